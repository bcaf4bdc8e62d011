/*
 * Runs VPN connections on the Mac. IKEv2 and L2TP go through the privileged helper client and
 * OpenVPN goes through OpenVPNHelper, and both report into one ConnectionState. The
 * ConnectionState setter is the hub: it drops repeated values, sets or clears the connection start
 * time, and raises Connecting, Connected, Disconnecting or Disconnected. ConnectError is raised
 * separately and never changes state by itself. Helper statuses reach HandleCallback from
 * callbacks added by RegisterCallbacks, or at construction from CheckForExistingConnections when
 * the helper already holds a connection under the brand name. ConnectAsync and DisconnectAsync
 * queue their work on AsyncHelper.
 */
using libVPNNative;
using System;
using System.Collections.Generic;
using System.Linq;
using Utilizr;
using Utilizr.Async;
using Utilizr.Logging;
using OVPN;
using VPNShared;
using Foundation;
using AppKit;
using Engine.Mac.Extensions;
using Utilizr.FileSystem;
using Utilizr.Conversion;
using Utilizr.Info;
using Utilizr.Network;

namespace Engine.Mac
{
    public class MacVPNController : IVPNController
    {
        /// <summary>
        /// Backing field for Instance only; VPNApp.AppState builds its own controller with new, so
        /// that one and this one are separate objects.
        /// </summary>
        private static MacVPNController _instance;

        /// <summary>
        /// Starts as L2TP until Connect stores the requested type; Disconnect and
        /// UpdateConnectionStart branch on it to choose between the helper and OpenVPN paths.
        /// </summary>
        public ConnectionType CurrentConnectionType { get; private set; } = ConnectionType.L2TP_IPSEC;
        /// <summary>
        /// The brand name from Config, used as the connection name in every helper call this class
        /// makes.
        /// </summary>
        private string _connectionName;
        private VPNServer _currentServer;
        private OpenVPNHelper _openVpnHelper;
        /// <summary>
        /// The status HandleCallback saw last, kept so a Disconnected after Disconnecting and a
        /// Connected after Reconnecting can be told apart from fresh transitions.
        /// </summary>
        private VPNConnectionStatus _previousVpnConnectionStatus;
        /// <summary>
        /// Null while not connected; set locally when Connected and then replaced by the helper's
        /// own start date where one is available.
        /// </summary>
        private DateTime? _connectionStart;
        private ConnectionState _connectionState;

        /// <summary>
        /// With a null brand name the existing-connection check is skipped, and callbacks are only
        /// registered later, when StartConnection succeeds.
        /// </summary>
        public MacVPNController()
        {
            _connectionName = Loadable<Config>.Instance.BrandName;
            if (_connectionName != null)
            {
                // Callbacks are registered only when the helper reports a hostname that maps to a
                // known server.
                CheckForExistingConnections(found => 
                {
                    if (found)
                    {
                        RegisterCallbacks();
                    }
                });
            }
        }

        public static MacVPNController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MacVPNController();
                }

                return _instance;
            }
        }

        public bool IsCityConnected(VPNCity city)
        {
            // Connected counts for a city only if its servers include the current one; a null city
            // gives false.
            if (ConnectionState == ConnectionState.Connected && city != null && city.GetServers().Contains(_currentServer))
            {
                return true;
            }

            return false;
        }

        // on app startup, check if the helper is still has an active connection and if so, register a callback hand handle disconnection
        private void CheckForExistingConnections(Action<bool> found)
        {
            VPNApp.HelperClient.GetConnectionHostnameForConnectionWithName(_connectionName, (NSString hostname, NSError hostnameError) =>
            {
                // For an empty hostname neither true nor false is reported, so the constructor's
                // continuation never runs.
                if (String.IsNullOrEmpty((string)hostname))
                {
                    return;
                }

                Log.Info("Current connection host: {0}", (string)hostname);

                // try to find and set the current server
                _currentServer = Loadable<ServerList>.Instance.FindServerByHostname((string)hostname);
                if (_currentServer != null)
                {
                    found?.Invoke(true);

                    VPNApp.HelperClient.GetConnectionStatusForConnectionWithName(_connectionName, (VPNConnectionStatus status, NSError error) =>
                    {
                        if (status == VPNConnectionStatus.Connected || status == VPNConnectionStatus.Connecting)
                            // we need to do them both so Connecting will allow us to receieve a disconnected state if user CLI disconnects
                            HandleCallback(status, error);
                    });
                }
                else
                {
                    found?.Invoke(false);
                }
            });
        }

        /// <summary>
        /// The helper answers registration with an Invalid status, which runs complete and stops
        /// there; every other status is passed to HandleCallback.
        /// </summary>
        private void RegisterCallbacks(Action complete = null)
        {
            VPNApp.HelperClient.AddCallback((VPNConnectionStatus status, NSError error) =>
            {
                if (status == VPNConnectionStatus.Invalid)
                {
                    Log.Info("callback registered");
                    complete?.Invoke();
                    return;
                }

                HandleCallback(status, error);

            }, _connectionName);
        }

        /// <summary>
        /// Maps a helper status to ConnectionState, raises ConnectError for failures and records
        /// the status. For example, Disconnecting sets Disconnected at once; a later Disconnected
        /// with no error then sees the previous status Disconnecting and leaves the state alone, so
        /// a reconnect already under way is not cut off.
        /// </summary>
        private void HandleCallback(VPNConnectionStatus connectionStatus, NSError error)
        {
            Log.Info("HandleCallback: {0:G}", connectionStatus);
            switch (connectionStatus)
            {
                // Changes nothing, but is still stored as the previous status below.
                case VPNConnectionStatus.InProgress:
                    break;

                case VPNConnectionStatus.Disonnected:
                case VPNConnectionStatus.Error:
                    // The error is raised as ConnectError before any state change, so listeners
                    // get the reason before Disconnected.
                    if (error != null)
                    {
                        Log.Info(error.ToString());
                        OnConnectError(_currentServer, error.ToException());
                    }
                    else if (connectionStatus == VPNConnectionStatus.Error) // error being null is still failure
                    {
                        OnConnectError(_currentServer, new Exception("The VPN helper reported an error."));
                    }
                    // after Disconnecting the app is already disconnected, and may be connecting again
                    if (connectionStatus == VPNConnectionStatus.Error || _previousVpnConnectionStatus != VPNConnectionStatus.Disconnecting)
                        ConnectionState = ConnectionState.Disconnected;
                    break;

                case VPNConnectionStatus.Disconnecting:
                    // Listeners get Disconnected here rather than Disconnecting, before the helper
                    // reports the final Disconnected.
                    ConnectionState = ConnectionState.Disconnected;
                    break;

                case VPNConnectionStatus.Connecting:
                    ConnectionState = ConnectionState.Connecting;
                    break;

                case VPNConnectionStatus.Connected:
                    // ignore reconnected state notification otherwise it resets the connection start date
                    if (_previousVpnConnectionStatus != VPNConnectionStatus.Reconnecting)
                        ConnectionState = ConnectionState.Connected;
                    break;

                case VPNConnectionStatus.Reconnecting:
                    // the connection stays up while the helper reasserts it
                    break;
            }

            // Stored after the switch so the checks above compare against the status before this
            // one.
            _previousVpnConnectionStatus = connectionStatus;
        }

        public event ConnectionStateHandler Connecting;
        public event ConnectionStateHandler Connected;
        public event ConnectionStateHandler Disconnecting;
        public event ConnectionStateHandler Disconnected;
        public event ConnectionStateHandler ConnectError;

        /// <summary>
        /// The result of BeginExecute is discarded, so nothing ends this call or observes an
        /// ArgumentException thrown by Connect.
        /// </summary>
        public void ConnectAsync(VPNServer server, ConnectionType connectionType)
        {
            AsyncHelper.BeginExecute(() =>
            {
                Connect(server, connectionType);
            });
        }

        private void Connect(VPNServer server, ConnectionType connectionType)
        {
            // if nothing set then then we are "currently" connecting to nothing - if not set to false (which it will be)
			if (server == null)
				return;
            
            // reconnecting
            if (ConnectionState == ConnectionState.Connected)
            {
                // Disconnect only sends the request; the fixed 3000 ms pause gives the helper time
                // before the new connection is created.
                Disconnect();
                Sleeper.Sleep(3000);
            }

            // Set before ConnectionState so that the Connecting event reports the new server.
            CurrentConnectionType = connectionType;
            _currentServer = server;
            ConnectionState = ConnectionState.Connecting;

            VPNConnectionType vpnConnectionType;
            switch (connectionType)
            {
                case ConnectionType.IKEV2:
                    vpnConnectionType = VPNConnectionType.Ikev2;
                    break;
                case ConnectionType.L2TP_IPSEC:
                    vpnConnectionType = VPNConnectionType.L2Tp;
                    break;
                case ConnectionType.OPEN_VPN:
                    vpnConnectionType = VPNConnectionType.OpenVPN;
                    break;

                // The three supported cases match the list from GetAvailableProtocols.
                default:
                    throw new ArgumentException($"{connectionType} is not currently supported on the mac platform");
            }

            Log.Info("Start connect: {0}", _currentServer.ServerName);

            StartConnection(server, vpnConnectionType);
        }

        private void StartConnection(VPNServer server, VPNConnectionType vpnConnectionType)
        {
            if (vpnConnectionType == VPNConnectionType.OpenVPN)
            {
                StartConnectionOpenVPN(server);
                return;
            }
            
            // The username from Details, the password turned into a plain string, and the
            // preshared key from Keys are passed to the helper under the brand connection name.
            VPNApp.HelperClient.CreateConnectionWithHost(server.ServerName, Loadable<Details>.Instance.Username, Loadable<Secure>.Instance.Pwd().ToUnsecureString(), vpnConnectionType, true, Loadable<Keys>.Instance.CiscoPresharedKey, _connectionName, (NSError error) =>
            {
                Log.Info("CreateConnectionWithHost called back");
                if (error != null)
                {
                    Log.Info("CreateConnectionWithHost received error");
                    OnConnectError(server, error.ToException());
                }
                else
                {
                    Log.Info("CreateConnectionWithHost succeeded");

                    // Callbacks are registered first, and ConnectServiceWithName runs only after
                    // the helper acknowledges them, so no status from the connect attempt is
                    // missed.
                    RegisterCallbacks(() =>
                    {
                        VPNApp.HelperClient.ConnectServiceWithName(_connectionName, (NSError connError) =>
                        {
                            if (connError != null)
                            {
                                OnConnectError(server, connError.ToException());
                            }
                            else
                            {
                                // Provisional start time; the later Connected transition and
                                // UpdateConnectionStart both overwrite it.
                                _connectionStart = DateTime.Now;
                            }
                        });
                    });
                }
            });
        }

        /// <summary>
        /// mode defaults to udp and StartConnection never passes another value. On success nothing
        /// changes here, because state moves through the StateChanged handler set up in
        /// SetupOpenVPNHelper.
        /// </summary>
        private void StartConnectionOpenVPN(VPNServer server, string mode = "udp")
        {
            SetupOpenVPNHelper();

            try
            {
                _openVpnHelper.Connect(server.IKEv2RemoteId, mode, (port, error) =>
                {
                    if (error != null)
                    {
                        OnConnectError(server, error);
                    }
                    else if (port < 0)
                    {
                        OnConnectError(server, new Exception($"Invalid port ({port}) returned when starting OpenVPN process."));
                    }

                    // Either failure ends in Disconnected, raised after ConnectError so listeners
                    // see the error first.
                    if (error != null || port < 0)
                    {
                        ConnectionState = ConnectionState.Disconnected;
                    }
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown synchronously by Connect are reported through ConnectError.
                OnConnectError(server, ex);
            }
        }

        /// <summary>
        /// The helper is created once and reused, so its handlers are attached only once however
        /// many times OpenVPN connects.
        /// </summary>
        private void SetupOpenVPNHelper()
        {
            if (_openVpnHelper != null)
                return;
            
            _openVpnHelper = new OpenVPNHelper();

            _openVpnHelper.AuthenticationFailed += (sender, args) => 
            {
                // Reports whichever server is current when the event fires.
                OnConnectError(_currentServer, new OpenVPNException(args.VerificationFailureMessage));
                ConnectionState = ConnectionState.Disconnected;
            };

            _openVpnHelper.StateChanged += (sender, args) => 
            {
                switch (args.State)
                {
                    case OVPNState.ConnectInProgress:
                        ConnectionState = ConnectionState.Connecting;
                        break;
                    case OVPNState.Connected:
                        ConnectionState = ConnectionState.Connected;
                        break;
                    case OVPNState.AuthenticationFailed:
                        // The AuthenticationFailed state only moves to Disconnecting; the
                        // AuthenticationFailed event above is what sets Disconnected.
                        ConnectionState = ConnectionState.Disconnecting;
                        break;
                }
            };

            _openVpnHelper.FatalError += (sender, args) => 
            {
                OnConnectError(_currentServer, new OpenVPNException(args.Message));
                ConnectionState = ConnectionState.Disconnected;
            };

            _openVpnHelper.ManagementDisconnected += (s, e) => 
            {
                // if state is disconnecting then it's expected we are disconnected
                if (IsConnected || ConnectionState == ConnectionState.Disconnecting)
                {
                    ConnectionState = ConnectionState.Disconnected;
                }
            };
        }

        /// <summary>
        /// OpenVPN keeps the local start time. For helper connections the helper's recorded start
        /// replaces it, so ConnectedDuration also covers a connection found at startup that began
        /// before the app ran.
        /// </summary>
        private void UpdateConnectionStart()
        {
            if (CurrentConnectionType == ConnectionType.OPEN_VPN) return;

            VPNApp.HelperClient.GetConnectionStartForConnectionWithName(_connectionName, (NSDate date, NSError startError) => {
                if (date != null)
                {
                    _connectionStart = date.ToDateTime(false);
                }
            });
        }

        public void DisconnectAsync()
        {
            // Disconnecting is set before the work is queued, so listeners hear of it at once.
            if (ConnectionState == ConnectionState.Disconnected) return; // no status would come back to end Disconnecting
            ConnectionState = ConnectionState.Disconnecting;

            AsyncHelper.BeginExecute(() =>
            {
                Disconnect();
            });
        }

        private void Disconnect()
        {
            // With no OpenVPN helper yet, no OpenVPN process was started by this controller, so
            // there is nothing to stop.
            if (CurrentConnectionType == ConnectionType.OPEN_VPN)
            {
                if (_openVpnHelper == null) return;
                
                // Only errors are handled here; the Disconnected state comes from the
                // ManagementDisconnected handler.
                _openVpnHelper.KillAllOpenVPNConnections(callback:(error) => {
                    if (error != null)
                    {
                        OnConnectError(_currentServer, error);
                        return;
                    }
                });
            }
            else
            {
                // Only errors are handled here; the state changes arrive as helper statuses
                // through HandleCallback.
                VPNApp.HelperClient.DisconnectServiceWithName(_connectionName, true, (NSError error) => {
                    if (error != null)
                    {
                        OnConnectError(_currentServer, error.ToException());
                        return;
                    }
                });
            }
        }

        public VPNServer CurrentServer()
        {
            return _currentServer;
        }

        public bool IsConnected
        {
            get
            {
                return ConnectionState == ConnectionState.Connected;
            }
        }

        public TimeSpan ConnectedDuration
        {
            get
            {
                // Zero when no start time is stored; otherwise local-time difference, e.g. start
                // 10:00:00 and now 10:05:30 gives 5 minutes 30 seconds.
                if (!_connectionStart.HasValue)
				{
					return TimeSpan.FromSeconds(0);
				}

				return DateTime.Now - _connectionStart.Value;
            }
        }

        public BandwidthUsage Usage
        {
            get
            {
                // Always the default value; no usage is tracked on this platform.
                return default(BandwidthUsage);
            }
        }

        public ConnectionState ConnectionState
        {
            get
            {
                return _connectionState;
            }

            private set
            {
                // Repeats are dropped so each transition raises its event once, e.g. Disconnecting
                // then Disconnected-with-error from the helper sets Disconnected twice but raises
                // Disconnected once.
                if (_connectionState == value)
                    return;

                _connectionState = value;

                switch (_connectionState)
                {
                    case ConnectionState.Connected:
                        _connectionStart = DateTime.Now;
                        // The local time is stored first so the duration is never empty; the
                        // helper's date, when it arrives, overwrites it.
                        UpdateConnectionStart();
                        OnConnected(_currentServer);
                        break;

                    case ConnectionState.Connecting:
                        OnConnecting(_currentServer);
                        break;

                    case ConnectionState.Disconnected:
                        // Clearing the start makes ConnectedDuration zero until the next
                        // Connected.
                        _connectionStart = null;
                        OnDisconnected(_currentServer);
                        break;

                    case ConnectionState.Disconnecting:
                        OnDisconnecting(_currentServer);
                        break;
                }
            }
        }

        public IEnumerable<ConnectionType> GetAvailableProtocols()
        {
            // A new list each call, in the order L2TP, IKEv2, OpenVPN.
            return new List<ConnectionType>()
            {
                ConnectionType.L2TP_IPSEC,
                ConnectionType.IKEV2,
                ConnectionType.OPEN_VPN, 
            };
        }

        protected virtual void OnConnecting(VPNServer server, Exception error = null)
        {
            Connecting?.Invoke(this, server, error);
        }

        protected virtual void OnConnected(VPNServer server, Exception error = null)
        {
            Connected?.Invoke(this, server, error);
        }

        protected virtual void OnDisconnecting(VPNServer server, Exception error = null)
        {
            Disconnecting?.Invoke(this, server, error);
        }

        protected virtual void OnDisconnected(VPNServer server, Exception error = null)
        {
            Disconnected?.Invoke(this, server, error);
        }

        /// <summary>
        /// Raises the event only; callers that need a state change set ConnectionState themselves.
        /// </summary>
        protected virtual void OnConnectError(VPNServer server, Exception error)
        {
            ConnectError?.Invoke(this, server, error);
        }
    }
}
