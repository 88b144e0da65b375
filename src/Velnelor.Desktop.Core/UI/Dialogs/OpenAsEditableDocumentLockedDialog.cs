/*
 * Two-option dialog for a document someone else has locked: it names the lock owner and offers
 * read-only opening or cancel.
 */
using Velnelor.Desktop.Common.Model;
using System;

namespace Velnelor.Desktop.Core.UI.Dialogs
{
    public class OpenAsEditableDocumentLockedDialog : IModalDialogTwoOptions
    {
        private readonly string _documentTitle;
        private readonly string _lockName;

        public OpenAsEditableDocumentLockedDialog(Document document)
        {
            _documentTitle = document.Title;

            // The title is read before this check, but Lock.Owner is read only after it, so a
            // document without a lock throws ArgumentException with its self link rather than a
            // null dereference.
            if (document.Lock == null)
                throw new ArgumentException("Lock dialog by LockedByElement is null doc:" + document.SelfLink);

            _lockName = document.Lock.Owner.Name;
            ButtonPositiveText = "Open Read-only";
            ButtonNegativeText = "Cancel";
        }

        public string Title => "This file is already locked";

        /// <summary>
        /// With owner name X and title Report.docx, the message begins "X has already locked
        /// Report.docx to make their changes."
        /// </summary>
        public string Message => string.Format("{0} has already locked {1} to make their changes. Would you like to open in read-only mode instead?", _lockName, _documentTitle);
        public string ButtonPositiveText { get; private set; }
        public string ButtonNegativeText { get; private set; }
    }
}
