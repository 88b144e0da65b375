/*
 * Describes the active proxy, its manual address, and whether system defaults and default
 * credentials apply.
 */
using System.Net;

namespace Velnelor.Desktop.Common.Communication.Proxy
{
    public interface IProxyProvider
    {
        IWebProxy WebProxy { get; }
        string ManualAddressSetting { get; }
        bool IsSystemDefaultProxy { get; }
        bool IsUsingDefaultCredentials { get; }
    }
}
