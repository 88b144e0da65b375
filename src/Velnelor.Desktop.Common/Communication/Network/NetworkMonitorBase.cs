/*
 * Tracks whether the network is available by reading NetworkInterface.GetIsNetworkAvailable once
 * at construction and then following NetworkChange.NetworkAvailabilityChanged events. Each event
 * goes through the handler into the virtual UpdateNetworkState, which derived classes can
 * override. Every read and write of the availability flag goes through IsNetworkAvailable, which
 * takes the same lock. Dispose removes the event handler.
 */
using System.Net.NetworkInformation;
using Velnelor.Desktop.Common.Logging;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Common.Communication.Network
{
    /// <summary>
    /// Base class for Network Monitoring
    /// </summary>
    public class NetworkMonitorBase : INetworkMonitorBase
    {
        /// <summary>
        /// Set to true only as the last constructor step, so an event raised during construction is
        /// logged but does not change the state.
        /// </summary>
        private readonly bool _allowProcessNetworkEvent;
        private readonly object _lockNetworkAvailable = new();
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<NetworkMonitorBase>();
        /// <summary>
        /// Starts as true and is replaced in the constructor by the value the system reports.
        /// </summary>
        private bool _networkAvailable = true;

        /// <summary>
        /// Base constructor
        /// </summary>
        public NetworkMonitorBase()
        {
            // The static event keeps a reference to this instance until Dispose(true) removes the
            // handler.
            NetworkChange.NetworkAvailabilityChanged += NetworkChangeOnNetworkAvailabilityChanged;
            _networkAvailable = NetworkInterface.GetIsNetworkAvailable();
            _allowProcessNetworkEvent = true;
        }

        /// <summary>
        /// Is the network available
        /// </summary>
        public bool IsNetworkAvailable
        {
            get
            {
                lock (_lockNetworkAvailable)
                {
                    return _networkAvailable;
                }
            }
            protected set
            {
                lock (_lockNetworkAvailable)
                {
                    _networkAvailable = value;
                }
            }
        }

        /// <summary>
        /// Clean up all background tasks
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// <see cref="NetworkMonitorBase"/>
        /// </summary>
        protected virtual void UpdateNetworkState(bool available)
        {
            // The old value is read first so the log line can show the change, such as from True
            // to False.
            var wasAvailable = IsNetworkAvailable;
            IsNetworkAvailable = available;
            _log.LogInformation("Network availability changed from {0} to {1}", wasAvailable, available);
        }

        /// <summary>
        /// Process any subscriber and clean up resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose(false) leaves the handler attached; only the disposing path
                // unsubscribes.
                NetworkChange.NetworkAvailabilityChanged -= NetworkChangeOnNetworkAvailabilityChanged;
            }
        }

        /// <summary>
        /// <see cref="NetworkChange.NetworkAvailabilityChanged"/>
        /// </summary>
        /// <param name="sender"><see cref="object"/></param>
        /// <param name="args"><see cref="NetworkAvailabilityEventArgs"/></param>
        protected void NetworkChangeOnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs args)
        {
            _log.LogDebug("NetworkAvailabilityChanged event raised with availability " + args.IsAvailable);
            if (_allowProcessNetworkEvent)
            {
                UpdateNetworkState(args.IsAvailable);
            }
        }
    }
}
