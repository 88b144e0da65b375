/*
 * Turns open requests into actions handed to the URL action runner. A Uri or an open-parameter
 * string each becomes one action that runs straight away. An offline open first looks up the
 * document's latest local file in the metadata store and confirms the file exists on disk. It then
 * runs either an editable or a read-only on-disk action, both built with the same document opener
 * and local event store.
 */
using Velnelor.Desktop.Common;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Core.CommandHandlers.Modules;
using Velnelor.Desktop.Core.Settings;
using Velnelor.Desktop.Core.UI.ClickActions;
using Velnelor.Desktop.Core.UI.Dialogs;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Entities;
using Microsoft.Extensions.Logging;
using System;

namespace Velnelor.Desktop.Core.UI
{
    public class UrlOpener : IUrlOpener
    {
        private readonly IUrlActionRunner _urlActionRunner;
        private readonly IFileSystemWrapper _fileSystemWrapper;
        private readonly IMetaDataStore _metaDataStore;
        private readonly IModalDialogDisplayer _modalDialogDisplayer;
        private readonly ILocalEventStore _localEventStore;
        private readonly IOpenDocument _documentOpener;

        public UrlOpener(IUrlActionRunner urlActionRunner,
            IFileSystemWrapper fileSystemWrapper,
            IMetaDataStore metaDataStore,
            IModalDialogDisplayer modalDialogDisplayer,
            ILocalEventStore localEventStore,
            IOpenDocument documentOpener)
        {
            _urlActionRunner = urlActionRunner;
            _fileSystemWrapper = fileSystemWrapper;
            _metaDataStore = metaDataStore;
            _modalDialogDisplayer = modalDialogDisplayer;
            _localEventStore = localEventStore;
            _documentOpener = documentOpener;
        }

        public void Open(Uri uri)
        {
            _urlActionRunner.Run(new OpenUriAction(uri));
        }

        public void Open(string openParameterString)
        {
            _urlActionRunner.Run(new OpenAction(openParameterString));
        }

        /// <summary>
        /// Shows an OK dialog and runs nothing if no local file is recorded for the document, or if
        /// the recorded path is no longer on disk.
        /// </summary>
        public void OpenOfflineUri(bool openReadOnly, Document document)
        {
            var selfLink = document.SelfLink;

            // The lookup is keyed by the document's self link, so document must not be null.
            DesktopFile latestDesktopFileFor = _metaDataStore.GetLatestDesktopFileFor(selfLink);

            if (latestDesktopFileFor == null || !_fileSystemWrapper.FileExists(latestDesktopFileFor.FilePath))
            {
                _modalDialogDisplayer.ShowOkDialog(new ModalDialogOneButton("Jalroro Collaboration Portal",
                    "Sorry, we're unable to open this file right now as you're offline. Bookmark this file when you're back online and you will be able to access it when you're offline in the future."));
                return;
            }

            // The file opens editable only when the document has a create-version link and
            // read-only was not requested. For example, openReadOnly set to false with a null
            // CreateVersionLink still opens read-only.
            if (document.CreateVersionLink != null && !openReadOnly)
                _urlActionRunner.Run(new OpenFileOnDiskEditableAction(_documentOpener, _localEventStore, selfLink, document, latestDesktopFileFor));
            else
                _urlActionRunner.Run(new OpenFileOnDiskReadOnlyAction(_documentOpener, _localEventStore, selfLink, document, latestDesktopFileFor));
        }
    }
}
