/*
 * Resolves the ConfigurationEnvironment for a combination of application, platform and top-level
 * domain.
 */
namespace Velnelor.Desktop.Common.Configuration
{
    public interface IEnvironmentProvider
    {
        ConfigurationEnvironment GetIEnvironment(ApplicationTypes application, PlatformTypes platform, string topLevelDomain);
    }
}
