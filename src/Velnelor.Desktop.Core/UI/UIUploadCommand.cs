/*
 * Four settable string fields with lower-case names, holding no logic or checks.
 */
namespace Velnelor.Desktop.Core.UI
{
    public class UIUploadCommand
    {
        public string createDocumentLink { get; set; }
        public string title { get; set; }
        public string extension { get; set; }
        public string filePath { get; set; }
    }
}
