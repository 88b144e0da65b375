namespace Velnelor.Desktop.Common.Communication.JsBridge;

/// <summary>
/// This attribute defines the name of the javascript function on the client
/// both the normal response function and callback response
/// </summary>
public class JsBridgeExportAttribute : Attribute
{

    /// <summary>
    /// Constructor
    /// </summary>
    public JsBridgeExportAttribute(string functionName)
    {
        // The name is stored exactly as given; no JavaScript identifier check is made.
        FunctionName = functionName;
    }

    /// <summary>
    /// Define the Javascript function name that will be called with the result of the call
    /// works with both normal response and callback function
    /// </summary>
    public string FunctionName { get; set; }
}
