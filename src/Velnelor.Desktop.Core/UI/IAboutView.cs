/*
 * Disposable view showing the version, support URL, license HTML, current user, top-level domain
 * and persisted connection status.
 */
using System;
using Velnelor.Desktop.Core.Push;

namespace Velnelor.Desktop.Core.UI
{
    public interface IAboutView : IDisposable
    {
        void ShowAboutView(string fileVersion, string supportUrl, string licenseContentsHtml,
            string currentUserName, string topLevelDomain, VelnelorPersistedConnectionStatus status);
    }
}
