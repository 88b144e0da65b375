/*
 * A document's version list; Versions starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace Velnelor.Desktop.Common.Model
{
    public class VersionHistory
    {
        public Uri SelfLink { get; set; }
        public List<Version> Versions { get; set; } = new List<Version>();
    }
}
