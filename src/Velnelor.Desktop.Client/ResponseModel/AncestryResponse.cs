/*
 * Describes one ancestor entry as a title plus its links.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    public class AncestryResponse
    {
        public string Title { get; set; }
        public LinkResponse[] Links { get; set; }

    }
}
