/*
 * Exposes application settings as a name-value collection behind an interface.
 */
using System.Collections.Specialized;

namespace Velnelor.Desktop.Common.Abstractions
{
    public interface IConfigurationWrapper
    {
        NameValueCollection AppSettings { get; }
    }
}
