/*
 * Turns a batch of stored analytics events into decorated events ready to send. The environment
 * label is derived once per batch from the configured top-level domain. Each event is paired with
 * its document from the metadata store when it has a document link. Events whose decoration throws
 * are logged and left out, and an extra generic event is inserted straight after any event that
 * has one.
 */
using System.Collections.Generic;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Common.Model;
using Velnelor.Desktop.Data;
using Velnelor.Desktop.Data.Entities;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.AnalyticEvents;

public class AnalyticEventDecorator : IAnalyticEventDecorator
{
    private readonly ILogger _log = VelnelorDesktopLogger.GetALog<AnalyticEventDecorator>();
    private readonly IMetaDataStore _metaDataStore;
    private readonly string _envHost;
    private readonly string _platformDescription;
    private readonly IUserSettingStore _userSettingsStore;

    public AnalyticEventDecorator(IConfiguration configuration, IMetaDataStore metaDataStore, IUserSettingStore userSettingsStore)
    {
        _metaDataStore = metaDataStore;
        _userSettingsStore = userSettingsStore;
        _envHost = configuration.TopLevelDomain;
        // This platform text is passed to each decorated event as its client value.
        _platformDescription = configuration.IsMac ? "mac" : "windows";
    }

    /// <summary>
    /// Known domains map to fixed labels; for example, "dev" gives "integration". Any other value
    /// is kept with a prefix, so "xyz" gives "unknown-xyz".
    /// </summary>
    private string GetEnvironmentDescription
    {
        get
        {
            switch (_envHost)
            {
                case "local": return "local";
                case "dev": return "integration";
                case "net": return "uklive";
                case "com": return "uslive";
                case "qat": return "trunkautomation";
                case "qar": return "releaseautomation";
                case "perf": return "performance";
                case "il3dev": return "il3integration";
                case "il3qat": return "il3trunkautomation";
                case "il3qar": return "il3releaseautomation";
                case "test": return "regression";
                case "dr": return "dr-test";
                case "usdr": return "usdr-test";
                case "ukdr": return "ukdr-test";
                default: return "unknown-" + _envHost;
            }
        }
    }

    /// <summary>
    /// The returned list keeps input order, with each generic extra event right after its source,
    /// and one failing event does not stop the rest.
    /// </summary>
    public IEnumerable<AnalyticEventDecorated> DecorateEventsWithRequiredData(
        IEnumerable<AnalyticsEvent> analyticEvents)
    {
        var environmentDescription = GetEnvironmentDescription;
        var decorateEventsWithRequiredData= new List<AnalyticEventDecorated>();
        foreach (var analyticEvent in analyticEvents)
        {
            try
            {
                // If decoration throws, nothing is added for this event, including its generic
                // copy.
                var decoratedEvent = GetAnalyticEventDecorated(analyticEvent, environmentDescription);
                decorateEventsWithRequiredData.Add(decoratedEvent);
                AddExtraGenericEventIfNeeded(decoratedEvent, decorateEventsWithRequiredData);
            }
            catch (System.Exception ex)
            {
                _log.LogError(ex, "{Message}", ex.Message);
            }
        }
        return decorateEventsWithRequiredData;
    }

    private AnalyticEventDecorated GetAnalyticEventDecorated(AnalyticsEvent analyticEvent, string environmentDescription)
    {
        Document document = null;
        // Events without a document link get a null document and therefore no document fields.
        if (analyticEvent.DocumentUri != null) document = _metaDataStore.GetVelnelorDocumentFor(analyticEvent.DocumentUri); // should be cached by this point
        return new AnalyticEventDecorated(analyticEvent, environmentDescription, _platformDescription, _userSettingsStore, document);
    }

    // used to add extra generic file version events to fit analytic consumer naming
    private void AddExtraGenericEventIfNeeded(AnalyticEventDecorated analyticEvent, List<AnalyticEventDecorated> decorateEventsWithRequiredData)
    {
        var genericEvent = AnalyticEventDecorated.CreateNewGenericEventFrom(analyticEvent);
        if (genericEvent != null) decorateEventsWithRequiredData.Add(genericEvent);
    }
}
