/*
 * Exposes one NextDouble call that returns a double; the implementer chooses the source.
 */
namespace Velnelor.Desktop.Core.Push
{
    public interface IGenerateRandom
    {
        double NextDouble();
    }
}
