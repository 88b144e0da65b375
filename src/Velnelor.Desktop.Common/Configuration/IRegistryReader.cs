/*
 * Reads a named registry value for the given application type and returns it as a string.
 */
namespace Velnelor.Desktop.Common.Configuration
{
    public interface IRegistryReader
    {
        string GetValue(ApplicationTypes appType, string keyName);
    }
}
