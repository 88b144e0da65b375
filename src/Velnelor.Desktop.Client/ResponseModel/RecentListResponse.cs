/*
 * Holds a list of recent documents with its links and a MaxItems count.
 */
using System.Collections.Generic;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class RecentListResponse
    {
        public LinkResponse[] Links { get; set; }
        public int MaxItems { get; set; }
        public IEnumerable<RecentDocumentResponse> Items { get; set; }
    }
}
