/*
 * View model summarising transfer traffic: document and item counts, total size, a has-documents
 * flag, a MaxSeconds value and the per-document items.
 */
using System.Collections.Generic;

namespace Velnelor.Desktop.Core.ViewModels
{
    public class TrafficViewModel
    {
        public int CountDocs { get; set; }
        public int TotalItems { get; set; }
        public long SizeDocs { get; set; }
        public bool HasDocs { get; set; }
        public int MaxSeconds { get; set; }
        public IEnumerable<TrafficItemViewModel> Documents { get; set; }
    }
}
