/*
 * Pairs the items of a document library listing with the links for that list.
 */
using Velnelor.Desktop.Common;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class DocumentLibraryCollectionResponse
    {
        public LinkResponse[] Links { get; set; }
        public DocumentLibraryItemResponse[] Items { get; set; }
    }
}
