using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Velnelor.Desktop.Common.Messaging;
using Velnelor.Desktop.Core.TinyMessages;
using Velnelor.Desktop.Core.UI.Presenters;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace Velnelor.Desktop.Win.UI.Views;

/// <summary>
/// The main window's native drop target. WebView2 takes drops itself, so WPF's drag and drop events
/// never fire over the page; this target replaces the web view windows' own (RegisterOn). A drag is
/// offered to IFileOperationPresenter, which accepts one file while the user is signed in and no
/// dialog is open, and an accepted drag is shown on the page through FileDraggedOverEvent. A drop
/// goes to the view model's HandleFileDropCommand, which hands it to
/// IFileOperationPresenter.OnUploadFile.
/// </summary>
internal class FileDropTarget : IOleDropTarget
{
    private const uint DropEffectNone = 0;
    private const uint DropEffectCopy = 1;

    private readonly IFileOperationPresenter _fileOperationPresenter;
    private readonly IMessageHub _hub;
    private readonly ICommand _dropCommand;
    private bool _accepted;

    public FileDropTarget(IFileOperationPresenter fileOperationPresenter, IMessageHub hub, ICommand dropCommand)
    {
        _fileOperationPresenter = fileOperationPresenter;
        _hub = hub;
        _dropCommand = dropCommand;
    }

    public void DragEnter(ComTypes.IDataObject pDataObj, uint grfKeyState, POINT pt, ref uint pdwEffect)
    {
        var files = GetFiles(pDataObj);
        _accepted = _fileOperationPresenter.OnDragEnter(files);
        if (_accepted)
        {
            _hub.Publish(new FileDraggedOverEvent(files[0]));
        }

        pdwEffect = _accepted ? DropEffectCopy : DropEffectNone;
    }

    public void DragOver(uint grfKeyState, POINT pt, ref uint pdwEffect)
    {
        pdwEffect = _accepted && _fileOperationPresenter.OnDragOver() ? DropEffectCopy : DropEffectNone;
    }

    public void DragLeave()
    {
        _fileOperationPresenter.OnDragLeave();
    }

    public void Drop(ComTypes.IDataObject pDataObj, uint grfKeyState, POINT pt, ref uint pdwEffect)
    {
        var files = GetFiles(pDataObj);
        if (_dropCommand.CanExecute(files))
        {
            _dropCommand.Execute(files);
        }

        pdwEffect = _accepted ? DropEffectCopy : DropEffectNone;
    }

    /// <summary>
    /// Takes the drop target of the window and of each of its child windows. Windows of another
    /// process refuse, and keep their own.
    /// </summary>
    public void RegisterOn(IntPtr window)
    {
        Register(window);
        EnumChildWindows(window, (child, _) =>
        {
            Register(child);
            return true;
        }, IntPtr.Zero);
    }

    private void Register(IntPtr window)
    {
        RevokeDragDrop(window);
        RegisterDragDrop(window, this);
    }

    /// <summary>
    /// The dragged files' paths; empty when the data holds no files.
    /// </summary>
    private static string[] GetFiles(ComTypes.IDataObject data)
    {
        return new DataObject(data).GetData(DataFormats.FileDrop) as string[] ?? [];
    }

    private delegate bool EnumWindowsProc(IntPtr window, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern bool EnumChildWindows(IntPtr parent, EnumWindowsProc callback, IntPtr lParam);

    [DllImport("ole32.dll")]
    private static extern int RegisterDragDrop(IntPtr window, IOleDropTarget dropTarget);

    [DllImport("ole32.dll")]
    private static extern int RevokeDragDrop(IntPtr window);
}
