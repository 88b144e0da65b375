/*
 * Contract to open a URL that is given as a plain string.
 */
namespace Velnelor.Desktop.Core.Abstractions
{
    public interface IOpenLink
    {
        void Open(string url);
    }
}
