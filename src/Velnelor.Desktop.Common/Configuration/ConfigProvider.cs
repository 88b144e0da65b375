/*
 * Resolves a setting by preferring the application's own settings and, only when a key is absent
 * there, looking it up in the environment chosen by application, platform and the configured
 * top-level domain.
 */
using Velnelor.Desktop.Common.Abstractions;

namespace Velnelor.Desktop.Common.Configuration
{
    public class ConfigProvider : IConfigProvider
    {
        private readonly IConfigurationWrapper _configurationWrapper;
        private readonly IEnvironmentProvider _environmentProvider;

        public ConfigProvider(IConfigurationWrapper configurationWrapper, IEnvironmentProvider environmentProvider)
        {
            _configurationWrapper = configurationWrapper;
            _environmentProvider = environmentProvider;
        }

        public string GetKey(ApplicationTypes application, PlatformTypes platform, string key)
        {
            // Read on every call, even when the requested key itself is present.
            var topLevelDomain = _configurationWrapper.AppSettings["TopLevelDomain"];
            var keyValue = _configurationWrapper.AppSettings[key];

            // Only a null value triggers the fallback; an empty string in the settings is returned
            // as it is, and without a non-blank TopLevelDomain no environment is consulted.
            if (keyValue == null && !string.IsNullOrWhiteSpace(topLevelDomain))
            {
                var environment = _environmentProvider.GetIEnvironment(application, platform, topLevelDomain);

                // A null environment or a bag without the key falls through and returns null.
                if (environment != null && environment.PropertyBag.ContainsKey(key))
                {
                    return environment.PropertyBag[key];
                }
            }

            return keyValue;
        }
    }
}
