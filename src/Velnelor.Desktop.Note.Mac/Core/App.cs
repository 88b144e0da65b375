namespace Velnelor.Desktop.Note.Core
{
    /// <summary>
    /// Keeps the note file for the page's calls (JavascriptAdapter).
    /// </summary>
    public class App : IApp
    {
        public string FileName { get; private set; } = string.Empty;

        public void Startup(string fileName)
        {
            FileName = fileName ?? string.Empty;
        }
    }
}
