using System.Reflection;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Velnelor.Desktop.Common.Communication.JsBridge;

/// <summary>
/// Exposes the [JsBridgeExport] methods of a target to a web page that has no native bridge.
/// The page calls <c>prompt(JSON.stringify([functionName, ...args]))</c>; the host hands the
/// prompt text to <see cref="InvokeFromJS"/> and returns its result as the prompt's answer.
/// </summary>
public class JsBridgeObject<T>
{
    private readonly T _target;
    private readonly string _objectName;
    private readonly ILogger _logger;
    private readonly Dictionary<string, MethodInfo> _methods;

    public JsBridgeObject(T target, string objectName)
        : this(target, objectName, null)
    {
    }

    public JsBridgeObject(T target, string objectName, ILogger<JsBridgeObject<T>> logger)
    {
        _target = target;
        _objectName = objectName;
        _logger = (ILogger)logger ?? NullLogger.Instance;
        _methods = typeof(T).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                            .Select(m => (Method: m, Export: m.GetCustomAttribute<JsBridgeExportAttribute>()))
                            .Where(m => m.Export != null)
                            .GroupBy(m => m.Export.FunctionName)
                            .ToDictionary(g => g.Key, g => g.First().Method, StringComparer.Ordinal);
    }

    /// <summary>
    /// The script that defines <c>window.&lt;objectName&gt;</c> with one function per export.
    /// </summary>
    public string JsScript()
    {
        var script = new StringBuilder();
        script.Append("(function() { window.").Append(_objectName).Append(" = {");
        script.Append(string.Join(",", _methods.Keys.Select(name =>
            $" {name}: function() {{ return prompt(JSON.stringify([{JsonSerializer.Serialize(name)}].concat(Array.prototype.slice.call(arguments)))); }}")));
        script.Append(" }; })();");
        return script.ToString();
    }

    /// <summary>
    /// Runs the call a prompt describes. <paramref name="handled"/> is false when the prompt is
    /// not a call to one of the exports, and the host then shows a normal prompt.
    /// </summary>
    public string InvokeFromJS(string prompt, out bool handled)
    {
        handled = false;
        if (string.IsNullOrWhiteSpace(prompt) || !prompt.TrimStart().StartsWith('['))
        {
            return null;
        }

        JsonElement[] call;
        try
        {
            call = JsonSerializer.Deserialize<JsonElement[]>(prompt);
        }
        catch (JsonException)
        {
            return null;
        }

        if (call == null || call.Length == 0 || call[0].ValueKind != JsonValueKind.String ||
            !_methods.TryGetValue(call[0].GetString(), out var method))
        {
            return null;
        }

        handled = true;
        var parameters = method.GetParameters();
        var arguments = new object[parameters.Length];
        for (var i = 0; i < parameters.Length; i++)
        {
            arguments[i] = i + 1 < call.Length ? ToParameter(call[i + 1], parameters[i].ParameterType) : null;
        }

        _logger.LogDebug("Bridge call {Object}.{Method}", _objectName, method.Name);
        var result = method.Invoke(_target, arguments);
        return result switch
        {
            null => null,
            string text => text,
            _ => JsonSerializer.Serialize(result)
        };
    }

    private static object ToParameter(JsonElement value, Type type)
    {
        if (value.ValueKind == JsonValueKind.Null || value.ValueKind == JsonValueKind.Undefined)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        if (type == typeof(string))
        {
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        return value.Deserialize(type);
    }
}
