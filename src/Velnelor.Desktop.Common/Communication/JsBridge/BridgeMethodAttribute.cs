namespace Velnelor.Desktop.Common.Communication.JsBridge;

/// <summary>
/// Marks a method on a listener class as eligible to be called from JavaScript via the native
/// bridge. Only public instance methods decorated with this attribute are exposed; everything
/// else is invisible to the web layer.
/// </summary>
[AttributeUsage(AttributeTargets.Method, Inherited = false)]
public sealed class BridgeMethodAttribute : Attribute
{
}
