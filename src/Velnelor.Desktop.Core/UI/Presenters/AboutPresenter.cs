/*
 * Fills an AboutViewModel from configuration, the version provider, the stored user and the option
 * settings. DecorateModel reads all four sources each time it runs and holds no state of its own.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Model;
using System.Diagnostics.CodeAnalysis;

namespace Velnelor.Desktop.Core.UI.Presenters;

[ExcludeFromCodeCoverage]
public class AboutPresenter : IAboutPresenter
{
    private readonly IConfiguration _configuration;
    private readonly IVersionProvider _versionProvider;
    private readonly IUserSettingStore _userStore;
    private readonly IStoreOptions _optionsStore;

    public AboutPresenter(IConfiguration configuration, IVersionProvider versionProvider,
        IUserSettingStore userStore, IStoreOptions optionsStore)
    {
        _configuration = configuration;
        _versionProvider = versionProvider;
        _userStore = userStore;
        _optionsStore = optionsStore;
    }

    public void DecorateModel(AboutViewModel model)
    {
        model.TopLevelDomain = _configuration.TopLevelDomain;
        model.FileVersion = "v" + _versionProvider.ApplicationFileVersion;
        // The log folder path is percent-escaped, so a space becomes %20 and a backslash becomes
        // %5C.
        model.LogPath = Uri.EscapeDataString(_configuration.LogFolderPath);
        model.AboutUri = "local://";
        model.SupportUri = _configuration.SupportUri;
        User? user = _userStore.Get();
        // Falls back to an empty name when no user is stored or when the user has no SelfLink.
        model.CurrentUserName = user != null && user.SelfLink != null ? user.GetPartialSelfUri : "";
        model.ShowUIOnStartUp = _optionsStore.OptionSettings.ShowUIOnStartUp;
    }
}
