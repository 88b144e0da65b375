/*
 * Turns the process's command-line arguments into inter-process commands, deciding by the first
 * argument only. AutoStart sets a static settings flag and, when another instance runs in the same
 * session, asks it to restore its window. UploadFile sends a full file path, and an argument
 * starting with the velnelor scheme becomes a login or open-document command. No arguments, or an
 * unrecognised first argument, send nothing.
 */
using System;
using System.Diagnostics;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Abstractions.Common;
using Velnelor.Desktop.Core.IPC;
using Velnelor.Desktop.Core.IPC.Commands;
using Velnelor.Desktop.Core.Settings;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.Adapters;

public class CommandLineAdapter : ICommandLineAdapter
{
    public const string AutostartCommand = "AutoStart";
    public const string UploadFileCommand = "UploadFile";
    private const string LoginCallback = "login-callback";
    private readonly IInterProcessMessenger _ipcMessenger;
    private readonly IProcessWrapper _processWrapperManager;
    private readonly ILogger _log;

    public CommandLineAdapter(IInterProcessMessenger ipcMessenger, IVelnelorDesktopLogger logger, IProcessWrapper processWrapperManager)
    {
        _ipcMessenger = ipcMessenger;
        _processWrapperManager = processWrapperManager;
        _log = logger.GetLog<CommandLineAdapter>();
    }

    public void Process(string[] args)
    {
        _log.LogDebug("Processing " + args.ToJson());

        // No arguments means a normal start with nothing to forward.
        if (args.Length == 0)
        {
            return;
        }

        // The match ignores case, so autostart and AUTOSTART are treated the same.
        if (args[0].Equals(AutostartCommand, StringComparison.CurrentCultureIgnoreCase))
        {
            CommandLineSettings.AutoStart = true;

            // The restore command is sent only when another process exists in this session;
            // otherwise nothing is sent.
            if (_processWrapperManager.AnotherProcessExistsIn(System.Diagnostics.Process.GetCurrentProcess().SessionId))
            {
                _ipcMessenger.Send(new RestoreWindowCommand());
            }
        }
        else if (args[0].Equals(UploadFileCommand, StringComparison.CurrentCultureIgnoreCase))
        {
            // Without a path after UploadFile, nothing is sent. Arguments past the second are
            // ignored.
            if (args.Length >= 2)
            {
                // Resolved here, against this process's current directory, before it is handed on.
                var path = System.IO.Path.GetFullPath(args[1]);

                _ipcMessenger.Send(new Velnelor.Desktop.Core.IPC.Commands.UploadFileCommand { FilePath = path });
            }
        }
        else if (args[0].StartsWith("velnelor://"))
        {
            // Checked before the open-document case because a login callback URI also starts with
            // the scheme. The match is a substring anywhere in the argument.
            if (args[0].Contains(LoginCallback))
            {
                _ipcMessenger.Send(new LoginCommand { Message = args[0] });
                return;
            }

            _ipcMessenger.Send(new OpenDocumentCommand { DocumentUri = args[0] });
        }
    }
}
