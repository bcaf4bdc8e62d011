// Stand-in for the native helper library libVPNNative and its privileged helper tool (a device of the OS).
// Connections live in a state file under HOME, so one outlives the app; OpenVPN is a local management interface.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Foundation;

namespace libVPNNative
{
	public delegate void VPNErrorCallback(NSError error);
	public delegate void VPNStatusCallback(VPNConnectionStatus status, NSError error);
	public delegate void VPNHostnameCallback(NSString hostname, NSError error);
	public delegate void VPNStartCallback(NSDate date, NSError error);
	public delegate void VPNPortCallback(int port, NSError error);

	public class VPNHelperClient : NSObject
	{
		const double BundledHelperToolVersion = 1.0;
		const string ErrorDomain = "libVPNNative";
		static readonly object stateLock = new object();
		static readonly object openVpnLock = new object();
		static TcpListener managementListener;
		static StreamWriter managementWriter;

		readonly Dictionary<string, VPNStatusCallback> callbacks = new Dictionary<string, VPNStatusCallback>();
		Task queue = Task.CompletedTask;

		class Connection
		{
			public string Host { get; set; }
			public string Username { get; set; }
			public bool HasPassword { get; set; }
			public bool HasSharedSecret { get; set; }
			public VPNConnectionType Type { get; set; }
			public VPNConnectionStatus Status { get; set; } = VPNConnectionStatus.Disonnected;
			public DateTime? Start { get; set; }
		}

		class HelperState
		{
			public double HelperToolVersion { get; set; }
			public Dictionary<string, Connection> Connections { get; set; } = new Dictionary<string, Connection>();
		}

		static string StatePath => Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
			"Library", "Application Support", "libVPNNative", "helper.json");

		static HelperState Load()
		{
			lock (stateLock)
				return File.Exists(StatePath) ? JsonSerializer.Deserialize<HelperState>(File.ReadAllText(StatePath)) : new HelperState();
		}

		static T Change<T>(Func<HelperState, T> change)
		{
			lock (stateLock)
			{
				var state = Load();
				var result = change(state);
				Directory.CreateDirectory(Path.GetDirectoryName(StatePath));
				File.WriteAllText(StatePath, JsonSerializer.Serialize(state));
				return result;
			}
		}

		static Connection Find(string name) => name != null && Load().Connections.TryGetValue(name, out var c) ? c : null;

		static NSError Error(long code, string description) =>
			new NSError(ErrorDomain, code, new Dictionary<string, string> { { NSError.LocalizedDescriptionKey, description } });

		// the helper answers on its own serial queue, off the caller's thread
		void Dispatch(Action work)
		{
			lock (callbacks)
				queue = queue.ContinueWith(_ => work(), TaskScheduler.Default);
		}

		void Report(string name, VPNConnectionStatus status, NSError error = null)
		{
			VPNStatusCallback callback;
			lock (callbacks)
				callbacks.TryGetValue(name, out callback);
			callback?.Invoke(status, error);
		}

		void SetStatus(string name, VPNConnectionStatus status, NSError error = null)
		{
			Change(s => { s.Connections[name].Status = status; s.Connections[name].Start = status == VPNConnectionStatus.Connected ? DateTime.UtcNow : null; return 0; });
			Report(name, status, error);
		}

		public void Destroy() => InvalidateHelperToolConnection();

		public bool InstallHelperTool() => Change(s => { s.HelperToolVersion = BundledHelperToolVersion; return true; });

		public void InvalidateHelperToolConnection()
		{
			lock (callbacks)
				callbacks.Clear();
		}

		public void StatusChanged(VPNConnectionStatus status)
		{
			lock (callbacks)
				foreach (var name in callbacks.Keys)
					Dispatch(() => Report(name, status));
		}

		public double HelperToolVersion => Load().HelperToolVersion;

		public void AddCallback(VPNStatusCallback callback, string name)
		{
			lock (callbacks)
				callbacks[name] = callback;
			Dispatch(() => callback(VPNConnectionStatus.Invalid, null));
		}

		public void GetConnectionHostnameForConnectionWithName(string name, VPNHostnameCallback callback) =>
			Dispatch(() => callback(Find(name) is Connection c ? new NSString(c.Host) : null, null));

		public void GetConnectionStatusForConnectionWithName(string name, VPNStatusCallback callback) =>
			Dispatch(() => callback(Find(name)?.Status ?? VPNConnectionStatus.Invalid, null));

		public void GetConnectionStartForConnectionWithName(string name, VPNStartCallback callback) =>
			Dispatch(() => callback(Find(name)?.Start is DateTime start ? (NSDate)start : null, null));

		public void CreateConnectionWithHost(string host, string username, string password, VPNConnectionType type, bool onDemand, string sharedSecret, string connectionName, VPNErrorCallback callback)
		{
			Dispatch(() =>
			{
				if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(connectionName) || type == VPNConnectionType.OpenVPN)
				{
					callback(Error(1, "The VPN configuration is invalid."));
					return;
				}
				Change(s =>
				{
					var old = s.Connections.GetValueOrDefault(connectionName);
					return s.Connections[connectionName] = new Connection { Host = host, Username = username, HasPassword = !string.IsNullOrEmpty(password),
						HasSharedSecret = !string.IsNullOrEmpty(sharedSecret), Type = type, Status = old?.Status ?? VPNConnectionStatus.Disonnected, Start = old?.Start };
				});
				callback(null);
			});
		}

		public void ConnectServiceWithName(string name, VPNErrorCallback callback)
		{
			Dispatch(() =>
			{
				var connection = Find(name);
				if (connection == null)
				{
					callback(Error(2, $"There is no VPN configuration named \"{name}\"."));
					return;
				}
				callback(null);
				SetStatus(name, VPNConnectionStatus.Connecting);
				Thread.Sleep(200);
				if (!connection.HasPassword || !connection.HasSharedSecret)
				{
					SetStatus(name, VPNConnectionStatus.Error, Error(3, connection.HasPassword ? "The IPSec shared secret is missing." : "User authentication failed."));
					SetStatus(name, VPNConnectionStatus.Disconnecting);
					SetStatus(name, VPNConnectionStatus.Disonnected);
					return;
				}
				SetStatus(name, VPNConnectionStatus.Connected);
			});
		}

		public void DisconnectServiceWithName(string name, bool removeOnDemand, VPNErrorCallback callback)
		{
			Dispatch(() =>
			{
				var connection = Find(name);
				callback(null);
				if (connection == null || connection.Status == VPNConnectionStatus.Disonnected)
					return;
				SetStatus(name, VPNConnectionStatus.Disconnecting);
				Thread.Sleep(100);
				SetStatus(name, VPNConnectionStatus.Disonnected);
			});
		}

		public void RunOpenVPN(string server, string certificatePath, string mode, int verb, int port, string execPath, VPNPortCallback callback)
		{
			Dispatch(() =>
			{
				StopOpenVPN();
				var listener = new TcpListener(IPAddress.Loopback, port);
				try
				{
					listener.Start();
				}
				catch (SocketException ex)
				{
					callback(-1, Error(4, ex.Message));
					return;
				}
				lock (openVpnLock)
					managementListener = listener;
				new Thread(() => ServeManagement(listener, server, certificatePath)) { IsBackground = true }.Start();
				callback(port, null);
			});
		}

		public void StopAllOpenVPNProcesses(VPNErrorCallback callback)
		{
			Dispatch(() =>
			{
				StopOpenVPN();
				callback(null);
			});
		}

		public void RunShellWithScript(string script, VPNErrorCallback callback)
		{
			new Thread(() =>
			{
				try
				{
					var process = Process.Start(new ProcessStartInfo("/bin/sh") { ArgumentList = { "-c", script }, UseShellExecute = false });
					process.WaitForExit();
					callback(process.ExitCode == 0 ? null : Error(5, $"The script exited with code {process.ExitCode}."));
				}
				catch (Exception ex)
				{
					callback(Error(5, ex.Message));
				}
			}) { IsBackground = true }.Start();
		}

		static void StopOpenVPN()
		{
			lock (openVpnLock)
			{
				try { WriteState(managementWriter, "EXITING,SIGTERM"); } catch (Exception) { }
				managementWriter?.BaseStream.Close();
				managementListener?.Stop();
				managementWriter = null;
				managementListener = null;
			}
		}

		static void WriteState(StreamWriter writer, string state) =>
			writer?.WriteLine($">STATE:{DateTimeOffset.UtcNow.ToUnixTimeSeconds()},{state}");

		// the OpenVPN process: its management interface on 127.0.0.1:port, held until the client releases it
		static void ServeManagement(TcpListener listener, string server, string certificatePath)
		{
			try
			{
				using var client = listener.AcceptTcpClient();
				var reader = new StreamReader(client.GetStream());
				var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
				lock (openVpnLock)
					managementWriter = writer;
				writer.WriteLine(">INFO:OpenVPN Management Interface Version 1 -- type 'help' for more info");
				writer.WriteLine(">HOLD:Waiting for hold release");
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					lock (openVpnLock)
					{
						switch (line.Trim())
						{
							case "state on":
								writer.WriteLine("SUCCESS: real-time state notification set to ON");
								break;
							case "hold release":
								writer.WriteLine("SUCCESS: hold release succeeded");
								if (!Tunnel(writer, server, certificatePath))
									return;
								break;
							case "signal SIGTERM":
								writer.WriteLine("SUCCESS: signal SIGTERM thrown");
								WriteState(writer, "EXITING,SIGTERM");
								return;
							// In this stub every command other than the three cases above gets
							// this error, including 'help', which the banner offers, and forms
							// such as 'state on all'. OpenVPN's real management interface accepts
							// 'help', 'status', 'state', 'log' and many other commands.
							default:
								writer.WriteLine("ERROR: unknown command, enter 'help' for more options");
								break;
						}
					}
				}
			}
			catch (Exception)
			{
				// closed by StopAllOpenVPNProcesses
			}
			finally
			{
				listener.Stop();
			}
		}

		static bool Tunnel(StreamWriter writer, string server, string certificatePath)
		{
			WriteState(writer, "RESOLVE,,,,");
			X509Certificate2 certificate;
			try
			{
				certificate = X509CertificateLoader.LoadCertificateFromFile(certificatePath);
			}
			catch (Exception)
			{
				writer.WriteLine($">FATAL:Cannot load certificate file {certificatePath}");
				return false;
			}
			WriteState(writer, "WAIT,,,,");
			WriteState(writer, "AUTH,,,,");
			if (certificate.NotAfter < DateTime.Now || certificate.NotBefore > DateTime.Now)
			{
				writer.WriteLine(">PASSWORD:Verification Failed: 'Auth'");
				WriteState(writer, "EXITING,auth-failure,,,");
				return false;
			}
			WriteState(writer, "GET_CONFIG,,,,");
			WriteState(writer, "ASSIGN_IP,,,,");
			WriteState(writer, $"CONNECTED,SUCCESS,,{server},");
			return true;
		}
	}
}
