namespace Velnelor.Desktop.Common.Communication.JsBridge;

/// <summary>
/// The outcome of a bridge call: the method's return value, or why it failed.
/// </summary>
public sealed class BridgeCallResult
{
    private BridgeCallResult(bool isSuccess, object? value, string? errorMessage)
    {
        IsSuccess = isSuccess;
        Value = value;
        ErrorMessage = errorMessage;
    }

    public bool IsSuccess { get; }

    public object? Value { get; }

    public string? ErrorMessage { get; }

    public static BridgeCallResult Success(object? value) => new(true, value, null);

    public static BridgeCallResult Failure(string errorMessage) => new(false, null, errorMessage);

    public static BridgeCallResult UnknownMethod(string methodName) => new(false, null, $"Unknown method '{methodName}'");
}
