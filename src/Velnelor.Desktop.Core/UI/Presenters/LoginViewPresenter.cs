/*
 * Opens the configured authorisation form through the link opener. Also fills in the version and
 * environment name shown on the sign-in view.
 */
using Velnelor.Desktop.Common.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Velnelor.Desktop.Core.UI.Presenters;

[ExcludeFromCodeCoverage]
public class LoginViewPresenter : ILoginViewPresenter
{
    private readonly IOpenLink _linkOpener;
    private readonly IConfiguration _configuration;

    private readonly IVersionProvider _versionProvider;

    private readonly ILogger _log;

    public LoginViewPresenter(
        IVelnelorDesktopLogger logger,
        IOpenLink linkOpener,
        IConfiguration configuration,
        IVersionProvider versionProvider)
    {
        _linkOpener = linkOpener;
        _configuration = configuration;
        _versionProvider = versionProvider;
        _log = logger.GetLog<LoginViewPresenter>();
    }

    public void OpenSignInPage()
    {
        _log.LogInformation("Open sign-in page");
        string formUrl = _configuration.AuthorisationFormURI.ToString();
        // The exact form address is logged at debug level before it is opened.
        _log.LogDebug("showing Form at:" + formUrl);
        _linkOpener.Open(formUrl);
    }

    public void DecorateModel(VersionEnvironmentViewModel model)
    {
        // Prefixed with "v", so for example 1.2.3 becomes v1.2.3.
        model.FileVersion = "v" + _versionProvider.ApplicationFileVersion;

        // The domain is trimmed and lower-cased before matching, so " NET " selects the first
        // name. Any other value is shown exactly as configured, untrimmed.
        switch (_configuration.TopLevelDomain.Trim().ToLower())
        {
            case "net":
                model.EnvironmentName = "Jalroro Collaboration Portal";
                break;
            case "com":
                model.EnvironmentName = "Jalroro Collaboration Portal for US Government & Healthcare";
                break;
            default:
                model.EnvironmentName = _configuration.TopLevelDomain;
                break;
        }
    }
}
