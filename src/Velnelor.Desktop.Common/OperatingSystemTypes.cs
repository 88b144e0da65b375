/*
 * Operating system and build targets that configuration reports through GetOsType.
 */
namespace Velnelor.Desktop.Common
{
    public enum OperatingSystemTypes
    {
        Win32Bit,
        Win64Bit,
        OSX,
        WinExe
    }
}
