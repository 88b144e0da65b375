/*
 * Declares a callback in the standard .NET event-handler shape: the sender plus a
 * MacNetworkStatusChangedArgs payload.
 */
namespace Velnelor.Desktop.MacUI
{
    public delegate void MacNetworkStatusChangedHandler(object sender, MacNetworkStatusChangedArgs e);
}
