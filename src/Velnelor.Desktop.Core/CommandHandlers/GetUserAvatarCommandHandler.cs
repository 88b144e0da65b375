/*
 * Downloads a user's avatar to a file on disk unless a cached copy was fetched within the last
 * hour and its file still exists. The avatar store, keyed by the command's user link, supplies the
 * cached record. That record's last-modified date goes with the download request. A NotModified
 * answer only refreshes the fetch date, while any other answer records the new file path and
 * last-modified date.
 */
using System.Net;
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers;

public class GetUserAvatarCommandHandler : RetryableHandler<GetUserAvatarCommand>
{
    private readonly IVelnelorApiFacade _apiFacade;
    private readonly IConfiguration _configuration;
    private readonly IStoreAvatar _avatarStore;
    private readonly IFileSystemWrapper _fileSystemWrapper;
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<GetUserAvatarCommandHandler>();

    /// <summary>
    /// This is the freshness window in minutes. A record downloaded 30 minutes ago whose file
    /// exists is skipped, while one downloaded 61 minutes ago is fetched again.
    /// </summary>
    private const int MinutesToDelayExistingAvatarRequestBy = 60;

    public GetUserAvatarCommandHandler(
        IVelnelorApiFacade apiFacade,
        IVelnelorDesktopLogger logger,
        IConfiguration configuration,
        IStoreAvatar avatarStore,
        IFileSystemWrapper fileSystemWrapper)
        : base(logger, configuration)
    {
        _apiFacade = apiFacade;
        _configuration = configuration;
        _avatarStore = avatarStore;
        _fileSystemWrapper = fileSystemWrapper;
    }

    protected override void OnExecute(GetUserAvatarCommand command)
    {
        var avatarData = _avatarStore.GetAvatarData(command.UserLink);

        if (avatarData != null)
        {
            // Both conditions must hold: a recent record whose file has gone missing still falls
            // through to a download.
            if ((DateTime.UtcNow - avatarData.DateDownloadedUtc).TotalMinutes < MinutesToDelayExistingAvatarRequestBy &&
                _fileSystemWrapper.FileExists(avatarData.FilePath))
            {
                _log.LogInformation(
                    "Skipping download of avatar for " + command.AvatarLink.AbsoluteUri +
                    " as downloaded at " + avatarData.DateDownloadedUtc.ToDateTimeString()
                );

                return;
            }
        }

        // This is null when no record exists, so a first download is made without a last-modified
        // date.
        var lastModified = avatarData?.LastModifiedDate;
        // The target path is taken before the download; on NotModified it is never written to the
        // store.
        var fileStorePath = _fileSystemWrapper.GetNewAvatarPath(_configuration);

        _log.LogInformation("Downloading avatar for " + command.AvatarLink.AbsoluteUri + " with " +
                            lastModified.ToDateTimeStringFromNullable());

        var response = _apiFacade.DownloadContentToDisk(command.AvatarLink, fileStorePath, lastModified);

        // Any status other than NotModified is stored as a fresh download. The nullable
        // LastModifiedDate is read with Value, which throws if the response carries none.
        if (response.StatusCode != HttpStatusCode.NotModified)
        {
            _avatarStore.StoreAvatarData(command.AvatarLink, command.UserLink, fileStorePath, response.LastModifiedDate!.Value);
        }
        else
        {
            // On NotModified with no earlier record there is nothing to update. With a record,
            // resetting the fetch date restarts the 60-minute skip window.
            if (avatarData != null)
            {
                _avatarStore.UpdateAvatarFetchDate(avatarData.IdentityInStore, DateTime.UtcNow);
            }
        }
    }

}
