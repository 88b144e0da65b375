/*
 * Hands a newly added offline item link to the offline module, which does all the work; this class
 * only wraps that single call in the retryable command handler.
 */
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Modules;

namespace Velnelor.Desktop.Core.CommandHandlers;

public class OfflineItemAddedCommandHandler : RetryableHandler<OfflineItemAddedCommand>
{
    private readonly IOfflineModule _offlineModule;

    public OfflineItemAddedCommandHandler(IVelnelorDesktopLogger logger, IConfiguration configuration, IOfflineModule offlineModule)
        : base(logger, configuration)
    {
        _offlineModule = offlineModule;
    }

    protected override void OnExecute(OfflineItemAddedCommand command)
    {
        _offlineModule.AddNewOfflineFile(command.OfflineItemUri);
    }
}
