/*
 * Tracks network availability from hub events and sign-in state from ApplyApplicationStatus. It
 * combines these with the push connection status to produce a short status label.
 */
using Velnelor.Desktop.Core.Push;
using Velnelor.Desktop.Core.Push.Models;

namespace Velnelor.Desktop.Core.UI.Presenters;

public class ConnectionStatusPresenter : IConnectionStatusPresenter
{
    private readonly IVelnelorApiPushFacade _apiPushFacade;
    private bool _signedIn;
    /// <summary>
    /// Starts true, so the presenter reports online until a NetworkUnAvailableEvent arrives.
    /// </summary>
    private bool _connectedState = true;

    public ConnectionStatusPresenter(IVelnelorApiPushFacade apiPushFacade, IMessageHub hub)
    {
        _apiPushFacade = apiPushFacade;


        hub.Subscribe<NetworkAvailableEvent>(_ => { _connectedState = true; });
        hub.Subscribe<NetworkUnAvailableEvent>(_ => { _connectedState = false; });
    }

    public bool IsConnected => _connectedState;

    public bool SignedIn => _signedIn;

    public string GetConnectionStatusText()
    {
        if (!_connectedState)
        {
            return "Offline";
        }

        // When the network is up but push is not connected, the label is "Connected"; when push is
        // connected, it is "Live".
        return _apiPushFacade.Status != VelnelorPushConnectionStatus.Connected ? "Connected" : "Live";
    }

    public void ApplyApplicationStatus(ApplicationState state)
    {
        // States other than LoggedIn and NotLoggedIn leave _signedIn unchanged.
        switch (state)
        {
            case ApplicationState.LoggedIn:
                _signedIn = true;
                break;
            case ApplicationState.NotLoggedIn:
                _signedIn = false;
                break;
        }
    }
}
