/*
 * Looks up a configuration value by key for a given application and platform.
 */
namespace Velnelor.Desktop.Common.Configuration
{
    public interface IConfigProvider
    {
        string GetKey(ApplicationTypes application, PlatformTypes platform, string key);
    }
}
