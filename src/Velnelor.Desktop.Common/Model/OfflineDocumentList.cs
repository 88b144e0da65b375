/*
 * Holds offline items; OfflineFiles starts as an empty list, so it is never null unless it is set
 * to null.
 */
using System;
using System.Collections.Generic;

namespace Velnelor.Desktop.Common.Model
{
    public class OfflineDocumentList
    {
        public List<OfflineDocument> OfflineFiles { get; set; } = new List<OfflineDocument>();
        public int MaxItems { get; set; }
        public Uri SelfLink { get; set; }
    }
}
