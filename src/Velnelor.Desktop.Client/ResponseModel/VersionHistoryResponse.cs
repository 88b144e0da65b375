/*
 * Bundles the list of versions for an item with its links.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    public class VersionHistoryResponse
    {
        public VersionResponse[] Versions { get; set; }
        public LinkResponse[] Links { get; set; }

    }
}
