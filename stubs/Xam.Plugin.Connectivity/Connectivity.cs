// Stand-in for Xam.Plugin.Connectivity (not served): plain stand-in. The device is connected unless a test's own call
// (CrossConnectivity.SetConnected(false)) says not; each change raises ConnectivityChanged and ConnectivityTypeChanged.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType { Cellular, WiFi, Desktop, Wimax, Other, Bluetooth }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
        public IEnumerable<ConnectionType> ConnectionTypes { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public delegate void ConnectivityTypeChangedEventHandler(object sender, ConnectivityTypeChangedEventArgs e);

    public interface IConnectivity : IDisposable
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
        IEnumerable<ulong> Bandwidths { get; }
        Task<bool> IsReachable(string host, int msTimeout = 5000);
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
        event ConnectivityChangedEventHandler ConnectivityChanged;
        event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly ConnectivityImplementation implementation = new ConnectivityImplementation();

        public static IConnectivity Current => implementation;

        /// <summary>A test's own call: the device goes on- or offline; a change raises the events.</summary>
        public static void SetConnected(bool connected) => implementation.SetConnected(connected);
    }

    public class ConnectivityImplementation : IConnectivity
    {
        volatile bool connected = true;

        public event ConnectivityChangedEventHandler ConnectivityChanged;
        public event ConnectivityTypeChangedEventHandler ConnectivityTypeChanged;

        public bool IsConnected => connected;

        public IEnumerable<ConnectionType> ConnectionTypes => connected ? new[] { ConnectionType.Desktop } : new ConnectionType[0];

        public IEnumerable<ulong> Bandwidths => new ulong[0];

        /// <summary>No host is contacted: reachable whenever the device is connected.</summary>
        public Task<bool> IsReachable(string host, int msTimeout = 5000) => Task.FromResult(connected);

        public Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000) => Task.FromResult(connected);

        internal void SetConnected(bool value)
        {
            if (connected == value) return;
            connected = value;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = value });
            ConnectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs { IsConnected = value, ConnectionTypes = ConnectionTypes });
        }

        /// <summary>The app disposes the process-wide instance; it stays usable, as there is nothing to release.</summary>
        public void Dispose() { }
    }
}
