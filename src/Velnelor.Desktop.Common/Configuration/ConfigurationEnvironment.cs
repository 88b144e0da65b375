/*
 * Holds one settings environment: the application and platform it serves, its top-level domain,
 * and its named string settings.
 */
using System.Collections.Generic;

namespace Velnelor.Desktop.Common.Configuration
{
  public class ConfigurationEnvironment
  {
    public ApplicationTypes Application { get; set; }

    public PlatformTypes Platform { get; set; }

    public string TopLevelDomain { get; set; } = string.Empty;

    public IDictionary<string, string> PropertyBag { get; set; } = new Dictionary<string, string>();
  }
}
