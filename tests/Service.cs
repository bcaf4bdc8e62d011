using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using ApiServer;
using Newtonsoft.Json;

namespace Tests
{
	// Starts the VPN service stand-in (stubs/ApiServer) once per test run on a free loopback port and points
	// the app at it. Call Start() before the first AppState is made: APIClient reads the URL when it is made.
	static class Service
	{
		static readonly object Lock = new object();
		static WebApplication _app;

		public static string Url { get; private set; }

		public static string Start()
		{
			lock (Lock)
			{
				if (_app == null)
				{
					var listener = new TcpListener(IPAddress.Loopback, 0);
					listener.Start();
					var port = ((IPEndPoint)listener.LocalEndpoint).Port;
					listener.Stop();
					Url = "http://127.0.0.1:" + port;
					_app = Program.Start(Url);
					Environment.SetEnvironmentVariable("ORTC_URL", Url + "/ortc");
				}
				// The config that the app ships, whichever test touches it first; the service URL is this run's.
				if (VPNShared.Config.Instance.BrandName == null)
					JsonConvert.PopulateObject(File.ReadAllText(Path.Combine(Root(), "GUI.Mac/Resources/config.jdat")), VPNShared.Config.Instance);
				VPNShared.Config.Instance.ApiServiceUrl = Url;
				return Url;
			}
		}

		static string Root()
		{
			var root = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(root.FullName, "VPN.sln")))
				root = root.Parent;
			return root.FullName;
		}

		// A fresh account on the service's trial plan.
		public static ServiceAccount NewAccount()
		{
			Start();
			var id = Guid.NewGuid().ToString("N").Substring(0, 8);
			return Store.AddAccount("Test " + id, id + "@example.com", "password-" + id);
		}

		// Only test code moves an account to the paid plan.
		public static void MoveToPaidPlan(ServiceAccount account)
		{
			Store.SetPlan(account, "premium");
		}

		public static bool WaitUntil(Func<bool> condition, int seconds = 15)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed.TotalSeconds > seconds)
					return false;
				Thread.Sleep(50);
			}
			return true;
		}
	}
}
