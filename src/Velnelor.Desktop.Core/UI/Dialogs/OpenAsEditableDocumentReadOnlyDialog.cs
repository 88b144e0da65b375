/*
 * Two-option dialog warning that a document will open read-only because its permissions changed;
 * the button texts are fixed in the constructor.
 */
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.UI.Dialogs
{
    public class OpenAsEditableDocumentReadOnlyDialog : IModalDialogTwoOptions
    {
        private string documentTitle;

        public OpenAsEditableDocumentReadOnlyDialog(Document document)
        {
            documentTitle = document.Title;
            ButtonPositiveText = "Open Read-only";
            ButtonNegativeText = "Cancel";
        }

        public string Title => "File permissions have changed";

        /// <summary>
        /// The document title is captured once in the constructor, so later title changes on the
        /// Document do not appear in the message.
        /// </summary>
        public string Message => string.Format("{0} will open as Read-only, changes will not be saved to Jalroro Collaboration Portal", documentTitle);

        public string ButtonPositiveText { get; private set; }
        public string ButtonNegativeText { get; private set; }
    }
}
