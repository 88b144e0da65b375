/*
 * Posts a marketing first-use message through the API facade, logging any failure at debug level
 * instead of letting it escape.
 */
using Velnelor.Desktop.Client;
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Commands;
using Velnelor.Desktop.Core.CommandProcessor;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.CommandHandlers;

public class MarketingFirstUseCommandHandler : RetryableHandler<MarketingFirstUseCommand>
{
    private readonly IVelnelorApiFacade _apiFacade;

    public MarketingFirstUseCommandHandler(IVelnelorDesktopLogger logger, IConfiguration configuration, IVelnelorApiFacade apiFacade) : base(logger, configuration)
    {
        _apiFacade = apiFacade;
    }

    protected override void OnExecute(MarketingFirstUseCommand command)
    {
        try
        {
            _apiFacade.PostMarketingMessage();
        }
        catch (VelnelorAuthenticationException)
        {
            RetryableLog.LogDebug("Marketing firstuse call failed with auth error - ignoring");
        }
        catch (Exception e)
        {
            RetryableLog.LogDebug("Marketing firstuse call failed: {Error}", e.Message);
        }
    }
}
