/*
 * Downloads an update package from the configured update server without OAuth into a temporary
 * file. It then moves the file into the update temp folder under a fixed configured name that
 * keeps the package's extension. The moved file's path is returned, or an empty string when the
 * download yields no response.
 */
using System;
using System.IO;
using Velnelor.Desktop.Client.Http;
using Velnelor.Desktop.Client.ResponseModel;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.AutoUpdate;

public class UpdatePackageDownloader : IUpdatePackageDownloader
{
    private readonly IConfiguration _configuration;
    private readonly IFileSystemWrapper _fileSystem;
    private readonly string _updateTempFolder;
    private readonly string _updatePackageFileName;
    private readonly IHttpWrapper _wrapper;
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<UpdatePackageDownloader>();

    public UpdatePackageDownloader(IConfiguration configuration, IFileSystemWrapper fileSystem, IHttpWrapper httpWrapper)
    {
        _updateTempFolder = configuration.AutoUpdateTempFolder;
        _updatePackageFileName = configuration.AutoUpdatePackageFileName;
        _configuration = configuration;
        _fileSystem = fileSystem;
        _wrapper = httpWrapper;
        _wrapper.With(configuration);
    }

    public string Download(string packageFileName)
    {
        // For a package named "package.zip", the request goes to the update URI plus
        // "/updates/package.zip", and the extension ".zip" is kept for both the temp file and the
        // final name.
        var uri = new Uri($"{_configuration.AutoUpdateUri}/updates/{packageFileName}");
        var extension = Path.GetExtension(packageFileName);
        var downloadedPackage = $"{Path.GetTempFileName()}{extension}";

        _log.LogDebug("Downloading package from {uri} to {downloadedPackage}", uri, downloadedPackage);

        // A zip content type is passed only for zip packages on Mac; every other case passes an
        // empty string.
        var contentType = _configuration.IsMac && extension==".zip" ? "application/x-zip-compressed" : string.Empty;
        // The wrapper is shared state. OAuth is turned off for this request and restored in the
        // finally block even when GetFile throws, so later calls are authenticated again.
        _wrapper.WithoutOAuth();
        RestOperationResponse downloadResponse;
        try
        {
            downloadResponse = _wrapper.GetFile(uri, downloadedPackage, contentType);
        }
        finally
        {
            _wrapper.WithOAuth();
        }

        if (downloadResponse != null)
        {
            // The folder is created on demand, and any previous package with the same final name
            // is deleted first so the move does not collide with an earlier download.
            if (!_fileSystem.DirectoryExists(_updateTempFolder))
            {
                _fileSystem.CreateDirectory(_updateTempFolder);
            }
            var locationOfPackage = Path.Combine(_updateTempFolder, _updatePackageFileName+extension);
            if (_fileSystem.FileExists(locationOfPackage))
            {
                _log.LogInformation("Removing existing downloaded update {updatePackage}", locationOfPackage);
                _fileSystem.DeleteFile(locationOfPackage);
            }
            _fileSystem.MoveFile(downloadedPackage, locationOfPackage);
            return locationOfPackage;
        }
        
        // A null response leaves nothing to move, so callers get an empty path.
        return string.Empty;
    }
}
