/*
 * Two-option dialog for a version conflict on a file; its message comes from a shared format
 * string filled with the file name and the version author.
 */
using System;

namespace Velnelor.Desktop.Core.UI.Dialogs
{
    public class VersionCreatedInBetweenModalDialog : IModalDialogTwoOptions
    {
        private readonly string _fileName;
        private readonly string _versionAuthor;

        public VersionCreatedInBetweenModalDialog(string fileName, string versionAuthor)
        {
            _fileName = fileName;
            _versionAuthor = versionAuthor;
        }
        public string Title => "Version conflict";

        /// <summary>
        /// Arguments go to the UIStrings format in order: the file name first, then the version
        /// author.
        /// </summary>
        public string Message => string.Format(UIStrings.VersionOverwrittenDialogMessage, _fileName, _versionAuthor);

        public string ButtonPositiveText => "Open Jalroro Collaboration Portal";

        public string ButtonNegativeText => "Ignore";
        /// <summary>
        /// Both callbacks return a new no-op delegate each time they are read.
        /// </summary>
        public Action CallbackButton1 => () => { };
        public Action CallbackButton2 => () => { };
    }
}
