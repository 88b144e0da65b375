/*
 * Contract with two ways to open a local document: one driven by flags for disk presence,
 * edit-mode changes and edit intent, the other by a local event store and a read-only switch.
 */
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;

namespace Velnelor.Desktop.Core.CommandHandlers.Modules
{
    public interface IOpenDocument
    {
        void OpenDocument(DesktopFile desktopFile, Document document, bool documentAlreadyOnDisk, bool hasChangedToEdit, bool hasChangedToReadOnly, bool openingForEdit);
        void OpenDocument(DesktopFile desktopFile, Document document, ILocalEventStore localEventStore, bool openingReadOnly);
    }
}
