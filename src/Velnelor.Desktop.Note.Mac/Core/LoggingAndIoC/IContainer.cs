/*
 * Resolves an instance of a registered type; BaseContainer implements it.
 */
namespace Velnelor.Desktop.Note.Core.LoggingAndIoC
{
    public interface IContainer
    {
        T ResolveInstance<T>();
    }
}
