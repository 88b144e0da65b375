namespace Velnelor.Desktop.Note.Core
{
    /// <summary>
    /// Started before the window opens, with the note file the app was opened with.
    /// </summary>
    public interface IApp
    {
        /// <summary>
        /// fileName is the .hn path OpenFile accepted, or an empty string when there is none.
        /// </summary>
        void Startup(string fileName);

        /// <summary>
        /// The note file given to Startup.
        /// </summary>
        string FileName { get; }
    }
}
