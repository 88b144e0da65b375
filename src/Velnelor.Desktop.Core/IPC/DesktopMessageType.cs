/*
 * Enum with a single member, so LOGIN has underlying value 0 and is the default.
 */
namespace Velnelor.Desktop.Core.IPC
{
    public enum DesktopMessageType
    {
        LOGIN
    }
}
