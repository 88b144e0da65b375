/*
 * Managed view of the OLE IDropTarget COM interface, through which a window receives drag-and-drop
 * callbacks; methods must stay in this order, since IUnknown-based interop calls them by vtable
 * slot.
 */
using System.Runtime.InteropServices;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace Velnelor.Desktop.Win.UI.Views;

/// <summary>
/// Defines methods required to be implemented by interface IDropTarget.
/// </summary>
[ComImport, Guid ("00000122-0000-0000-C000-000000000046")]
[InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
internal interface IOleDropTarget
{
    /// <summary>
    /// pdwEffect arrives holding the effects the source allows and is set to the effect the target
    /// will apply.
    /// </summary>
    void DragEnter (
        [In] ComTypes.IDataObject pDataObj,
        [In] uint grfKeyState,
        [In] POINT pt,
        [In, Out] ref uint pdwEffect);

    void DragOver (
        [In] uint grfKeyState,
        [In] POINT pt,
        [In, Out] ref uint pdwEffect);

    void DragLeave ();

    void Drop (
        [In] ComTypes.IDataObject pDataObj,
        [In] uint grfKeyState,
        [In] POINT pt,
        [In, Out] ref uint pdwEffect);
}
