namespace Velnelor.Desktop.Note.Core.Adapters
{
    /// <summary>
    /// The calls the note page makes (through JavascriptAdapterForMac, as uiFacade).
    /// </summary>
    public interface IJavascriptAdapter
    {
        /// <summary>
        /// The text of the open note; empty when the app was opened without one.
        /// </summary>
        string GetDocument();

        /// <summary>
        /// operation "save" writes uri, which carries the note's new text, to the note file.
        /// actionedFrom records where the request came from.
        /// </summary>
        void RunCommand(string operation, string uri, string actionedFrom);
    }
}
