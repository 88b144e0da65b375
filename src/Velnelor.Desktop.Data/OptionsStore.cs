/*
 * Keeps option settings in options.json in the configured folder, loading them on first access and
 * caching them afterwards. If the file is missing or cannot be parsed, default settings are
 * created and written to the file at once. Settings that are loaded or created register this store
 * as their observer, and Save serialises the cached settings back to the file.
 */
using System;
using System.IO;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Abstractions.Common;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Data.Entities;
using Velnelor.Desktop.Data.Mappers;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Data;

public class OptionsStore : IStoreOptions
{
    private readonly IFileSystemWrapper _fileSystemWrapper;
    private readonly ILogger _log;
    private readonly string _path;

    private OptionSettings _optionSettings;

    public OptionsStore(IConfiguration config, IFileSystemWrapper fileSystemWrapper, IVelnelorDesktopLogger log)
    {
        _fileSystemWrapper = fileSystemWrapper;
        _log = log.GetLog<OptionsStore>();

        fileSystemWrapper.CreateFolderIfNotExists(config.OptionStoreFolderPath);
        _path = Path.Combine(config.OptionStoreFolderPath, "options.json");
    }

    /// <summary>
    /// First access reads or creates the file; later accesses return the cached object.
    /// </summary>
    public OptionSettings OptionSettings => _optionSettings ??= RetrieveOptionSettings();

    public bool OptionsExists => _fileSystemWrapper.FileExists(_path);

    public void Save()
    {
        // Going through the property means a Save before any access first loads or creates the
        // settings, then writes them back.
        _fileSystemWrapper.WriteAllText(_path, OptionSettings.ToJson());
    }

    private OptionSettings RetrieveOptionSettings()
    {
        // Checks the real file system directly, while OptionsExists goes through the wrapper.
        if (!File.Exists(_path))
        {
            return CreateOptionSettings();
        }

        return ReadOptionSettings();
    }

    private OptionSettings ReadOptionSettings()
    {
        try
        {
            var optionSettings = _fileSystemWrapper.ReadAllText(_path).FromJson<OptionSettings>();
            optionSettings.RegisterObserver(this);
            return optionSettings;
        }
        catch (Exception ex)
        {
            // The defaults are written over the unreadable file by CreateOptionSettings, so its
            // contents are replaced.
            _log.LogWarning("Error in parsing options.json. Will use default values", ex);
            return CreateOptionSettings();
        }
    }

    private OptionSettings CreateOptionSettings()
    {
        var optionSettings = new OptionSettings();
        optionSettings.RegisterObserver(this);

        // Writing at creation time means OptionsExists becomes true on the first settings access.
        _fileSystemWrapper.WriteAllText(_path, optionSettings.ToJson());
        return optionSettings;
    }
}
