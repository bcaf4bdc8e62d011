/*
 * Defines what callers need from a VPN connection controller, along with the delegates it raises.
 * A caller starts a tunnel with ConnectAsync, passing a server and a ConnectionType that should
 * come from GetAvailableProtocols, and ends it with DisconnectAsync; both are asynchronous by
 * contract. Progress comes through the Connecting, Connected, Disconnecting, Disconnected and
 * ConnectError events. Each event passes the controller, the server and an exception that is set
 * only for a failed connect. Between events, callers can read ConnectionState, IsConnected,
 * CurrentServer (null when not running), CurrentConnectionType, ConnectedDuration and Usage;
 * UsageHandler reports bandwidth figures per server.
 */
using System;
using System.Collections.Generic;

namespace VPNShared
{
    /// <summary>
    /// Values count from None = 0 in declaration order, so an unset IconHint reads as None;
    /// Connected, Disconnected and ConnectError share names with controller events, while Info and
    /// ApiError have no matching event here.
    /// </summary>
    public enum IconHint
    {
        None,
        Info,
        ConnectError,
        Connected,
        Disconnected,
        ApiError
    }

    /// <summary>
    /// Delegate for callbacks on the VPN service connection
    /// </summary>
    /// <param name="sender">The OVPN class that is performing the connection</param>
    /// <param name="server">The server element that this connection is for</param>
    /// <param name="error">Not null if the callback corresponds to a connect error.</param>
    public delegate void ConnectionStateHandler(object sender, VPNServer server, Exception error);

    /// <summary>
    /// Delegate for callbacks on the bandwidth usage for a given server (and internally, protocol)
    /// </summary>
    /// <param name="sender">The OVPN class from which this usage information came from</param>
    /// <param name="server">The server endpoint which these usage stats were returned for</param>
    /// <param name="usage">Bandwidth usage information</param>
    public delegate void UsageHandler(object sender, VPNServer server, BandwidthUsage usage);

    /// <summary>
    /// Interface to exposed functionality for the VPN product
    /// </summary>
    public interface IVPNController
    {
        /// <summary>
        /// Notification the controller has begun a connection to a VPN endpoint
        /// </summary>
        event ConnectionStateHandler Connecting;

        /// <summary>
        /// Notification the controller has a connection to a VPN endpoint
        /// </summary>
        event ConnectionStateHandler Connected;

        /// <summary>
        /// Notification the controller is disconnecting from a VPN endpoint
        /// </summary>
        event ConnectionStateHandler Disconnecting;

        /// <summary>
        /// Notification the controller has disconnected from a VPN endpoint
        /// </summary>
        event ConnectionStateHandler Disconnected;

        /// <summary>
        /// Notification that connecting to a VPN endpoint failed
        /// </summary>
        event ConnectionStateHandler ConnectError;

        /// <summary>
        /// Asynchronously begin a connection to the given VPN endpoint using the specified connection strategy
        /// </summary>
        /// <param name="server">The server to connect to</param>
        /// <param name="connectionType">Transport to use for the VPN connection</param>
        void ConnectAsync(VPNServer server, ConnectionType connectionType);

        /// <summary>
        /// Asynchronously begin a disconnection to the given VPN endpoint
        /// </summary>
        void DisconnectAsync();

        /// <summary>
        /// Return a VPNServer instance if the controller is currently running, otherwise null
        /// </summary>
        /// <returns></returns>
        VPNServer CurrentServer();

        /// <summary>
        /// Determine if the VPN service is connected.
        /// </summary>
        bool IsConnected { get; }


        /// <summary>
        /// Get the amount of time the service has been connected for
        /// </summary>
        TimeSpan ConnectedDuration { get; }

        /// <summary>
        /// Get the amount of used bandwidth for the service endpoint
        /// </summary>
        BandwidthUsage Usage { get; }

        /// <summary>
        /// Get the current state of the controller
        /// </summary>
        ConnectionState ConnectionState { get; }
        
        /// <summary>
        /// Determine what protocols are available on the given controller instance
        /// </summary>
        /// <returns>Enumerable list of obtained protocols</returns>
        IEnumerable<ConnectionType> GetAvailableProtocols();

        /// <summary>
        /// Determine if there is a current connection instance available and return the type of it.
        /// </summary>
        ConnectionType CurrentConnectionType {get;}
    }
}
