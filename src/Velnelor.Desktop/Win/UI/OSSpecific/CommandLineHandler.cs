using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Velnelor.Desktop.Common.Communication.Proxy;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Abstractions.Common;
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Core.IPC;
using Velnelor.Desktop.Core.IPC.Commands;

namespace Velnelor.Desktop.Win.UI.OSSpecific;

/// <summary>
/// Decides at start-up what the arguments mean for this process. Returns true when it must shut
/// down: after -ResetProxySetup, or when another instance already runs in this session. That
/// instance gets the arguments over the named pipe (Core's CommandLineAdapter: AutoStart,
/// UploadFile &lt;path&gt;, velnelor://…) or, with no arguments, a RestoreWindow message that shows
/// its window. In the first instance AutoStart applies at once, and an UploadFile or velnelor://
/// argument is sent over the pipe to this same process from the background: the send waits for
/// the pipe, so it arrives once the session has started listening.
/// </summary>
public class CommandLineHandler : ICommandLineHandler
{
    public const string ResetProxySetupSwitch = "-ResetProxySetup";

    private readonly ICommandLineAdapter _commandLineAdapter;
    private readonly IInterProcessMessenger _interProcessMessenger;
    private readonly IProcessWrapper _processWrapper;
    private readonly IConfiguration _configuration;
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<CommandLineHandler>();

    public CommandLineHandler(ICommandLineAdapter commandLineAdapter, IInterProcessMessenger interProcessMessenger,
        IProcessWrapper processWrapper, IConfiguration configuration)
    {
        _commandLineAdapter = commandLineAdapter;
        _interProcessMessenger = interProcessMessenger;
        _processWrapper = processWrapper;
        _configuration = configuration;
    }

    public bool HandleCommandLine(string[] args)
    {
        if (args.Any(arg => arg.Equals(ResetProxySetupSwitch, StringComparison.OrdinalIgnoreCase)))
        {
            ResetProxySetup();
            return true;
        }

        if (_processWrapper.AnotherProcessExistsIn(Process.GetCurrentProcess().SessionId))
        {
            _log.LogInformation("Another instance is running; handing over {Count} argument(s)", args.Length);
            if (args.Length == 0)
            {
                _interProcessMessenger.Send(new RestoreWindowCommand());
            }
            else
            {
                _commandLineAdapter.Process(args);
            }

            return true;
        }

        if (args.Length > 0 && args[0].Equals(CommandLineAdapter.AutostartCommand, StringComparison.CurrentCultureIgnoreCase))
        {
            _commandLineAdapter.Process(args);
        }
        else if (args.Length > 0)
        {
            Task.Run(() => _commandLineAdapter.Process(args));
        }

        return false;
    }

    /// <summary>
    /// The program stores no proxy settings of its own: the proxy is detected from the system at
    /// every start (App.OnStartup) and handed to the installer only in the update arguments. So a
    /// reset detects it afresh and logs the result; the caller then ends the process.
    /// </summary>
    private void ResetProxySetup()
    {
        _configuration.ProxyProvider = new ProxyProvider(new ProxyInfoProvider(_configuration.TopLevelDomain));
        _log.LogInformation("Proxy setup reset: proxy found {HasProxy}, system default {IsSystemDefault}, default credentials {DefaultCredentials}",
            _configuration.HasProxy, _configuration.ProxyProvider.IsSystemDefaultProxy, _configuration.ProxyProvider.IsUsingDefaultCredentials);
    }
}
