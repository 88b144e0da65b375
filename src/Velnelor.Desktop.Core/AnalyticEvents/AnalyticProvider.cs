/*
 * Sends a batch of decorated events to Segment through a client created for that batch. Events are
 * walked in order. Before tracking an event for a user who differs from the previous event's user,
 * an Identify call attaches app version, OS, auto-update and deployment details to that
 * identifier. Each event is then tracked through AnalyticEventToSend and flushed at once. Events
 * with no identifier are only logged and never sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velnelor.Desktop.Common.Abstractions;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Microsoft.Extensions.Logging;
using Segment.Analytics;
using Segment.Serialization;

namespace Velnelor.Desktop.Core.AnalyticEvents;

public class AnalyticProvider : IAnalyticProvider
{
    private readonly IConfiguration _configuration;
    private readonly IVersionProvider _versionProvider;
    private readonly string _analyticKey;
    private readonly ILogger _log;

    public AnalyticProvider(IConfiguration configuration, IVersionProvider versionProvider, IVelnelorDesktopLogger logger)
    {
        _configuration = configuration;
        _versionProvider = versionProvider;
        _analyticKey = configuration.AnalyticsKey;
        _log = logger.GetLog<AnalyticProvider>();
    }

    public void SendEvents(IEnumerable<AnalyticEventDecorated> eventsToSend)
    {
        // Materialises the sequence once so it is not enumerated twice; an empty batch returns
        // before any client is built.
        var events = eventsToSend as AnalyticEventDecorated[] ?? eventsToSend.ToArray();
        if (events.Length == 0) return;
        // A new client is made on each call from the configured key and host, with the batch size
        // passed as well.
        var analyticClient = new Analytics(new Segment.Analytics.Configuration(_analyticKey, events.Length, _configuration.AnalyticsHost));
        // Starts empty, so the first event with an identifier always triggers Identify.
        string lastUserToSendIdentifyFor = string.Empty;
        foreach (var analyticEvent in events)
        {
            if (string.IsNullOrEmpty(analyticEvent.identifier))
            {
                _log.LogDebug("identifier is empty for an event of type {eventType}",analyticEvent.EventTypeDescription);
            }
            else
            {
                // Compared only with the previous sent event, so users A, A, B, A produce three
                // Identify calls: A, B, then A again.
                if (analyticEvent.identifier != lastUserToSendIdentifyFor)
                {
                    _log.LogDebug("User ({user} is new for an event of type {eventType}",analyticEvent.identifier,analyticEvent.EventTypeDescription);
                    var autoUpdateStatus = _configuration.AutoUpdateEnabled ? "Desktop Auto Update Enabled" : "Desktop Auto Update Disabled";
                    // Only the exact value "msi" counts as an enterprise deployment; any other
                    // value, including null, reports the standalone installer.
                    var deploymentType = _configuration.WindowsSetupType == "msi" ? "Enterprise Deployment" : "Standalone Installer";

                    var properties = new JsonObject
                    {
                        { "Desktop App Version", _versionProvider.ApplicationFileVersion },
                        { "Desktop OS", _versionProvider.OperatingSystemVersion },
                        { "Desktop Auto Update", autoUpdateStatus },
                        { "Desktop Deployment Type", deploymentType }
                    };
                    _log.LogDebug("Sending user properties : {userProps}",properties.ToJson());
                    analyticClient.Identify(analyticEvent.identifier, properties);
                }
                lastUserToSendIdentifyFor = analyticEvent.identifier;
                SendEvent(analyticEvent, analyticClient);
                // Flushing after every track call sends each event right away instead of holding
                // it for the batch.
                analyticClient.Flush();
            }
        }
    }

    /// <summary>
    /// The current app file version is sent as each event's version property.
    /// </summary>
    private void SendEvent(AnalyticEventDecorated analyticEvent, Analytics analyticClient)
    {
        _log.LogDebug("Sending event of type {eventType}",analyticEvent.EventTypeDescription);
        var eventToSend = AnalyticEventToSend.Create(analyticEvent, _versionProvider.ApplicationFileVersion);
        analyticClient.Track(eventToSend.AnalyticName, eventToSend.AnalyticProperties);
    }
}
