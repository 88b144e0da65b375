/*
 * Sends locally stored analytic events in one batch per call: it reads every stored event,
 * decorates them with required data, hands them to the provider and then empties the store.
 * Nothing is read or sent when analytics are disabled in configuration or the network monitor
 * reports no network, so events stay stored for a later call. Any exception is logged and
 * swallowed, so a failure while reading, decorating or sending never reaches the caller.
 */
using System.Diagnostics.CodeAnalysis;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.AnalyticEvents;
using Velnelor.Desktop.Core.Network;
using Velnelor.Desktop.Data;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.TimedComponents;

[ExcludeFromCodeCoverage]
public class AnalyticSender : ISendAnalytics
{
    private readonly IAnalyticStore _analyticStore;
    private readonly IAnalyticProvider _analyticProvider;
    private readonly INetworkMonitor _networkMonitor;
    private readonly IAnalyticEventDecorator _analyticEventDecorator;
    private readonly ILogger _log;
    private readonly bool _analyticEnabled;

    public AnalyticSender(IAnalyticStore analyticStore,
        IAnalyticProvider analyticProvider,
        IVelnelorDesktopLogger velnelorDesktopLogger,
        IConfiguration configuration,
        INetworkMonitor networkMonitor,
        IAnalyticEventDecorator analyticEventDecorator)
    {
        _analyticStore = analyticStore;
        _analyticProvider = analyticProvider;
        _networkMonitor = networkMonitor;
        _analyticEventDecorator = analyticEventDecorator;
        _log = velnelorDesktopLogger.GetLog<AnalyticSender>();
        // Read once at construction, so this instance never sees a later change to the
        // configuration value.
        _analyticEnabled = configuration.AnalyticsEnabled;
    }

    /// <summary>
    ///     Entry point for sending analytic events during regular sync cycle
    /// </summary>
    public void Send()
    {
        _log.Trace("Start collecting");

        if (!_analyticEnabled)
        {
            _log.LogDebug("Analytic off in config, not sending analytic events.");
            return;
        }

        if (!_networkMonitor.IsNetworkAvailable)
        {
            _log.LogDebug("Offline, not sending analytic events.");
            return;
        }

        _log.LogDebug("Analytic enabled");

        try
        {
            // Materialised once so the emptiness check, the logged count and the decoration all
            // work from the same snapshot of the store.
            var events = _analyticStore.GetEvents().ToList();

            if (!events.Any())
            {
                return;
            }
            _log.LogInformation("Decorating {0} analytic events", events.Count());
            var decoratedEvents = _analyticEventDecorator.DecorateEventsWithRequiredData(events).ToList();

            _log.LogInformation("Sending analytics for {0} events", decoratedEvents.Count());
            _analyticProvider.SendEvents(decoratedEvents);
            
            // Reached only when SendEvents returned without throwing; if decorating or sending
            // fails, the catch skips this and the events remain stored for the next call.
            _analyticStore.RemoveAll();
            _log.Trace("Stop collecting");
        }
        catch (Exception e)
        {
            _log.LogError(e, "{Message}", e.Message);
        }
    }
}
