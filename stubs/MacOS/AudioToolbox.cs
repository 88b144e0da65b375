// Plain stand-in for the macOS API (AudioToolbox), for building and running here; on a Mac the programs build against the real SDK.
// The programs only import the namespace; this empty class makes it exist.
namespace AudioToolbox
{
    internal static class AudioToolboxNamespace
    {
    }
}
