using System.Collections.Specialized;
using System.Configuration;

namespace Velnelor.Desktop.Common.Abstractions
{
    /// <summary>
    /// The appSettings of the application's .config file.
    /// </summary>
    public class ConfigurationWrapper : IConfigurationWrapper
    {
        public NameValueCollection AppSettings => ConfigurationManager.AppSettings;
    }
}
