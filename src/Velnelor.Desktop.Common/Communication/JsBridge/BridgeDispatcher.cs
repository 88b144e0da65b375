using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Common.Communication.JsBridge;

/// <summary>
/// Resolves a bridge method call by name, coerces <see cref="JsonElement"/> arguments to the
/// target parameter types, invokes the method, and returns the result or error as a
/// <see cref="BridgeCallResult"/>.
///
/// Only public instance methods decorated with <see cref="BridgeMethodAttribute"/> and declared
/// by the concrete class are eligible.
/// </summary>
public sealed class BridgeDispatcher
{
    private readonly IReadOnlyDictionary<string, Func<object?[], Task<object?>>> _methods;
    private readonly ILogger _logger;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="target">The object whose bridge methods will be exposed.</param>
    /// <param name="logger">Logger instance.</param>
    public BridgeDispatcher(object target, ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(target);
        _logger  = logger;
        _methods = BuildMethodTable(target);
    }

    /// <summary>All registered method names. Useful for diagnostics and tests.</summary>
    public IReadOnlyCollection<string> RegisteredMethods => _methods.Keys.ToList();

    /// <summary>
    /// Dispatches a call by <paramref name="methodName"/> with optional <paramref name="parameters"/>.
    /// </summary>
    public async Task<BridgeCallResult> DispatchAsync(string methodName, object?[] parameters)
    {
        // Names are matched with ordinal, case-sensitive comparison, so the JavaScript side must
        // send the exact .NET method name.
        if (!_methods.TryGetValue(methodName, out var invoker))
        {
            _logger.LogWarning("Unknown bridge method called: '{MethodName}'", methodName);
            return BridgeCallResult.UnknownMethod(methodName);
        }

        try
        {
            // A null parameter array is treated as an empty one, which only matches methods that
            // take no parameters.
            var returnValue = await invoker(parameters ?? Array.Empty<object?>());
            return BridgeCallResult.Success(returnValue);
        }
        catch (TargetParameterCountException)
        {
            _logger.LogWarning("Parameter count mismatch for bridge method '{MethodName}'", methodName);
            return BridgeCallResult.Failure($"Parameter count mismatch for method '{methodName}'");
        }
        catch (Exception ex)
        {
            // An exception thrown inside the target method arrives wrapped in
            // TargetInvocationException; the inner message is returned to the caller when one
            // exists.
            var message = ex is TargetInvocationException tie ? tie.InnerException?.Message ?? ex.Message : ex.Message;
            _logger.LogError(ex, "Bridge method '{MethodName}' threw an exception", methodName);
            return BridgeCallResult.Failure(message);
        }
    }

    private static IReadOnlyDictionary<string, Func<object?[], Task<object?>>> BuildMethodTable(object target)
    {
        var table = new Dictionary<string, Func<object?[], Task<object?>>>(StringComparer.Ordinal);

        // Discover public instance methods declared by the concrete type.
        var methods = target.GetType()
                            .GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

        // DeclaredOnly excludes inherited methods, even marked ones. Overloads share a name, so
        // only the last one found stays in the table.
        foreach (var method in methods.Where(m => m.GetCustomAttribute<BridgeMethodAttribute>() is not null))
        {
            var captured    = method;
            var paramInfos  = method.GetParameters();

            table[method.Name] = async rawArgs =>
            {
                // The count is checked before conversion so that a mismatch raises
                // TargetParameterCountException, which DispatchAsync reports as a count error.
                if (rawArgs.Length != paramInfos.Length)
                    throw new TargetParameterCountException();

                var coerced = ConvertArguments(rawArgs, paramInfos);
                var result  = captured.Invoke(target, coerced);

                // Support both Task and non-Task return types transparently.
                return result switch
                {
                    Task<object?> typedTask => await typedTask,
                    Task          plainTask => await AwaitResultAsync(plainTask, captured.ReturnType),
                    _                       => result,
                };
            };
        }

        return table;
    }

    private static async Task<object?> AwaitResultAsync(Task task, Type returnType)
    {
        await task;
        return returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>)
            ? returnType.GetProperty("Result")!.GetValue(task)
            : null;
    }

    private static object?[] ConvertArguments(object?[] rawArgs, ParameterInfo[] paramInfos)
    {
        var coerced = new object?[paramInfos.Length];

        for (var i = 0; i < paramInfos.Length; i++)
        {
            var raw  = rawArgs[i];
            var type = paramInfos[i].ParameterType;

            coerced[i] = CoerceArgument(raw, type);
        }

        return coerced;
    }

    private static object? CoerceArgument(object? raw, Type targetType)
    {
        // Null passes through unchanged; a value-type parameter then fails at Invoke and is
        // reported as an error message.
        if (raw is null)
            return null;

        // Handle System.Text.Json deserialized values
        if (raw is JsonElement element)
        {
            // The primitive getters throw when the JSON kind does not match, for example a JSON
            // string given to an int parameter.
            if (targetType == typeof(string)) return element.GetString();
            if (targetType == typeof(int))    return element.GetInt32();
            if (targetType == typeof(double)) return element.GetDouble();
            if (targetType == typeof(bool))   return element.GetBoolean();

            // Fall back to full deserialization for complex types
            return JsonSerializer.Deserialize(element.GetRawText(), targetType);
        }

        // Already a compatible CLR type
        if (targetType.IsAssignableFrom(raw.GetType()))
            return raw;

        // Last resort: string → parse
        var rawString = raw.ToString()!;
        // A non-JSON value is parsed from its ToString text, for example the string "42" becomes
        // the int 42; if parsing fails, the raw value is passed on unchanged.
        if (targetType == typeof(string)) return rawString;
        if (targetType == typeof(int)    && int.TryParse(rawString, out var i))    return i;
        if (targetType == typeof(double) && double.TryParse(rawString, out var d)) return d;
        if (targetType == typeof(bool)   && bool.TryParse(rawString, out var b))   return b;

        return raw;
    }
}
