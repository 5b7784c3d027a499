/*
 * Wraps the shared Plugin.Connectivity instance and adds a ForceOffline switch on top of it. Each
 * assignment of that switch is announced through the messenger as a ConnectivityUpdateMessage.
 * IsConnected and IsHostReachable report offline while the switch is on. The explicit
 * IConnectivity.IsConnected and the reachability probes pass straight to the plugin.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace JalvaTro.Core.ApiService
{
    public class ConnectivityService : IConnectivityService, IConnectivity, IDisposable
    {

        public event ConnectivityChangedEventHandler ConnectivityChanged;
        public event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;
        

        private bool forceOffline;
        IMvxMessenger messenger;

        public ConnectivityService(IMvxMessenger messenger)
        {
            this.messenger = messenger;
        }
        
        public bool ForceOffline
        {
            get
            {
                return forceOffline;
            }
            // The message is published on every assignment, including one that leaves the value
            // unchanged.
            set
            {

                forceOffline = value;
                var onOfflineModeChangedMessage = new ConnectivityUpdateMessage(this);
                messenger.Publish(onOfflineModeChangedMessage);
            }
        }

        public System.Collections.Generic.IEnumerable<Plugin.Connectivity.Abstractions.ConnectionType> ConnectionTypes => CrossConnectivity.Current.ConnectionTypes;

        public System.Collections.Generic.IEnumerable<ulong> Bandwidths => CrossConnectivity.Current.Bandwidths;

        bool IConnectivity.IsConnected => CrossConnectivity.Current.IsConnected;

        public void Dispose()
        {
             // Disposes the plugin's static Current instance, which this service does not create.
             CrossConnectivity.Current.Dispose();
        }
        
        public bool IsConnected(bool exceptForceOffline = false)
        {
            // Example: with the device online and ForceOffline on, the result is false, unless
            // exceptForceOffline is true, which reports the device's real state.
            return Plugin.Connectivity.CrossConnectivity.Current.IsConnected && (exceptForceOffline || !ForceOffline);
        }

        public bool IsHostReachable()
        {
            // No host is contacted; the result equals IsConnected() with its default argument.
            return Plugin.Connectivity.CrossConnectivity.Current.IsConnected && !ForceOffline;
        }

        public async Task<bool> IsReachable(string host, int msTimeout = 5000)
        {
            return await CrossConnectivity.Current.IsReachable(host, msTimeout);
        }

        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            return await CrossConnectivity.Current.IsRemoteReachable(host, port, msTimeout);
        }
    }

    public class ConnectivityUpdateMessage : MvxMessage
    {

        public ConnectivityUpdateMessage(object sender) : base(sender)
        {

        }
    }
}
