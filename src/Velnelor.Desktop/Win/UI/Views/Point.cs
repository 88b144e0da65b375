/*
 * Two sequential ints, marshaled as the native POINT in drop callbacks.
 */
using System.Runtime.InteropServices;

namespace Velnelor.Desktop.Win.UI.Views;

[StructLayout (LayoutKind.Sequential)]
internal struct POINT
{
    public int x;
    public int y;
}
