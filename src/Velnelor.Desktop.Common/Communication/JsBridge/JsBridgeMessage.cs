namespace Velnelor.Desktop.Common.Communication.JsBridge;

/// <summary>
/// Represents a message sent from the javascript bridge via the BridgeRequest command
/// </summary>
public sealed class JsBridgeMessage
{
    /// <summary>
    /// The name of the object to call
    /// </summary>
    public string ObjectName { get; set; } = string.Empty;

    /// <summary>
    /// The method to call on the object
    /// </summary>
    public string MethodName { get; set; } = string.Empty;

    /// <summary>
    /// Values to parse into the method set with MethodName
    /// </summary>
    public object[] Parameters { get; set; }

    /// <summary>
    /// Identifier of the callback that receives the response, if any
    /// </summary>
    public string? CallbackId { get; set; }
}
