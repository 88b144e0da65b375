/*
 * Fetches the update manifest and passes the result to the jitter configuration, as a plain
 * command handler without the retryable base. Nothing is caught, so a failure in either call
 * leaves Execute with an exception.
 */
using Velnelor.Desktop.Core.AutoUpdate;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Velnelor.Desktop.Core.Jitter;

namespace Velnelor.Desktop.Core.CommandHandlers;

public class ManifestDownloadCommandHandler : ICommandHandler<ManifestDownloadCommand>
{
    private readonly IUpdateManifestRetriever _manifestRetriever;
    private readonly IConfigureJitter _configureJitter;

    public ManifestDownloadCommandHandler(IUpdateManifestRetriever manifestRetriever, IConfigureJitter configureJitter)
    {
        _manifestRetriever = manifestRetriever;
        _configureJitter = configureJitter;
    }

    public void Execute(ManifestDownloadCommand command)
    {
        var result = _manifestRetriever.Get();

        _configureJitter.Update(result);
    }

    /// <summary>
    /// Compensation takes no action, so no rollback of jitter settings is attempted after a
    /// failure.
    /// </summary>
    public void Compensate(ManifestDownloadCommand command, CommandFailureReason failureReason)
    {
        //IGNORE
    }
}
