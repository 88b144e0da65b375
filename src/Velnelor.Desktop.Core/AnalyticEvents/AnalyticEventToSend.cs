/*
 * Converts a decorated event into the name, time and property object handed to the Segment client.
 * The four base properties are always set, and the document properties are added only when they
 * hold non-blank text. Keys from the event's stored JSON data are added last and never overwrite
 * any of these.
 */
using System;
using Velnelor.Desktop.Common.Json;
using Segment.Serialization;

namespace Velnelor.Desktop.Core.AnalyticEvents;

public class AnalyticEventToSend
{
    public const string AnalyticFieldPlatform = "desktop";
    public string AnalyticName { get; private set; }
    public DateTime EventDateTime { get; set; }
    public JsonObject AnalyticProperties { get; private set; }

    public static AnalyticEventToSend Create(AnalyticEventDecorated analyticEvent, string currentVersion)
    {
        return new AnalyticEventToSend
        {
            AnalyticName = analyticEvent.EventTypeDescription,
            AnalyticProperties = GetProperties(analyticEvent, currentVersion),
            EventDateTime = analyticEvent.EventDateTime
        };
    }

    /// <summary>
    /// platform, version, environment and client are added even when null, and the conditional keys
    /// follow. The order matters because the event-data loop below skips any key already present.
    /// </summary>
    private static JsonObject GetProperties(AnalyticEventDecorated analyticEvent, string currentVersion)
    {
        var analyticsProperties = new JsonObject
        {
            { "platform", analyticEvent.platform },
            { "version", currentVersion },
            { "environment", analyticEvent.environment },
            { "client", analyticEvent.client },
        };

        AddPropertyIfPresent(analyticsProperties, analyticEvent.documentId, "documentId");
        AddPropertyIfPresent(analyticsProperties, analyticEvent.workspaceId, "workspaceId");
        AddPropertyIfPresent(analyticsProperties, analyticEvent.fileExtension, "fileExtension");
        AddPropertyIfPresent(analyticsProperties, analyticEvent.fileSize, "fileSize");
        AddPropertyIfPresent(analyticsProperties, analyticEvent.isOwnFile, "isOwnFile");
        AddPropertyIfPresent(analyticsProperties, analyticEvent.readOnly, "readOnly");

        // Stored event data is read as a JSON object, and every value is flattened to its string
        // form. A key that is already set, such as "platform" or "fileSize", keeps its value.
        if (!string.IsNullOrEmpty(analyticEvent.EventData))
        {
            var eventData = JsonHelper.Deserialize<System.Collections.Generic.Dictionary<string, System.Text.Json.JsonElement>>(analyticEvent.EventData);
            if (eventData != null)
            {
                foreach (var kvp in eventData)
                {
                    if (!analyticsProperties.ContainsKey(kvp.Key)) analyticsProperties.Add(kvp.Key, kvp.Value.ToString());
                }
            }
        }

        return analyticsProperties;
    }

    /// <summary>
    /// Skips null, empty and whitespace values, so an event without a document carries none of the
    /// six document keys.
    /// </summary>
    private static void AddPropertyIfPresent(JsonObject properties, string propertyToCheck, string nameToUse)
    {
        if (!string.IsNullOrWhiteSpace(propertyToCheck)) properties.Add(nameToUse, propertyToCheck);
    }
}
