// Stand-in for the OVPN library: an OpenVPN helper that, once ConnectWork reports the management port,
// reads the OpenVPN management interface over TCP and raises its events.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace OVPN
{
	public delegate void ConnectWorkCallback(int port, Exception error);

	public delegate void KillConnectionCallback(Exception error);

	public enum OVPNState
	{
		ConnectInProgress,
		Connected,
		AuthenticationFailed
	}

	public class OVPNStateChangedEventArgs : EventArgs
	{
		public OVPNState State { get; set; }
	}

	public class OVPNAuthenticationFailedEventArgs : EventArgs
	{
		public string VerificationFailureMessage { get; set; }
	}

	public class OVPNFatalErrorEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public abstract class AbstractOpenVPNHelper
	{
		public event EventHandler<OVPNAuthenticationFailedEventArgs> AuthenticationFailed;
		public event EventHandler<OVPNStateChangedEventArgs> StateChanged;
		public event EventHandler<OVPNFatalErrorEventArgs> FatalError;
		public event EventHandler ManagementDisconnected;

		protected AbstractOpenVPNHelper()
		{
		}

		protected abstract void ConnectWork(string host, string mode, ConnectWorkCallback callback);

		protected abstract void KillAllOpenVPNConnectionsWork(KillConnectionCallback callback);

		public void Connect(string host, string mode, ConnectWorkCallback callback)
		{
			ConnectWork(host, mode, (port, error) =>
			{
				if (error == null && port >= 0)
				{
					try
					{
						Attach(port);
					}
					catch (Exception ex)
					{
						error = ex;
					}
				}
				callback?.Invoke(port, error);
			});
		}

		public void KillAllOpenVPNConnections(KillConnectionCallback callback)
		{
			KillAllOpenVPNConnectionsWork(callback);
		}

		void Attach(int port)
		{
			var client = new TcpClient("127.0.0.1", port);
			var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
			writer.WriteLine("state on");
			writer.WriteLine("hold release");
			new Thread(() => Read(client)) { IsBackground = true }.Start();
		}

		void Read(TcpClient client)
		{
			try
			{
				using (client)
				{
					var reader = new StreamReader(client.GetStream());
					string line;
					while ((line = reader.ReadLine()) != null)
						Handle(line);
				}
			}
			catch (Exception)
			{
				// the connection was closed or reset
			}
			ManagementDisconnected?.Invoke(this, EventArgs.Empty);
		}

		// >STATE:time,NAME,... ; >PASSWORD:Verification Failed: 'Auth' ; >FATAL:message
		void Handle(string line)
		{
			if (line.StartsWith(">STATE:"))
			{
				var fields = line.Substring(7).Split(',');
				if (fields.Length < 2 || fields[1] == "EXITING")
					return;
				StateChanged?.Invoke(this, new OVPNStateChangedEventArgs { State = fields[1] == "CONNECTED" ? OVPNState.Connected : OVPNState.ConnectInProgress });
			}
			else if (line.StartsWith(">PASSWORD:Verification Failed"))
			{
				StateChanged?.Invoke(this, new OVPNStateChangedEventArgs { State = OVPNState.AuthenticationFailed });
				AuthenticationFailed?.Invoke(this, new OVPNAuthenticationFailedEventArgs { VerificationFailureMessage = line.Substring(10) });
			}
			else if (line.StartsWith(">FATAL:"))
			{
				FatalError?.Invoke(this, new OVPNFatalErrorEventArgs { Message = line.Substring(7) });
			}
		}
	}
}
