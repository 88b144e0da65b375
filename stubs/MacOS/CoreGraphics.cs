// Plain stand-in for the macOS API (CoreGraphics), for building and running here; on a Mac the programs build against the real SDK.
// double stands in for nfloat.
namespace CoreGraphics
{
    public readonly record struct CGRect(double X, double Y, double Width, double Height);
}
