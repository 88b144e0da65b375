/*
 * Holds RecentDocument entries; Documents starts empty, so adding entries needs no null check.
 */
using System;
using System.Collections.Generic;

namespace Velnelor.Desktop.Common.Model
{
    public class RecentList
    {
        public List<RecentDocument> Documents { get; set; } = new List<RecentDocument>();
        public int MaxItems { get; set; }
        public Uri SelfLink { get; set; }
    }
}
