/*
 * Small connection helpers shared by the views: connecting to a city, formatting the connected
 * time and naming protocols.
 */
using System;
using Engine.Mac;
using Utilizr;
using VPNShared;

namespace Util
{
	public static class ConnectionHelper
	{
		public static void Connect(VPNCity city)
		{
			var server = city.GetRandomUsableServer();
			// A city with no usable server is silently left unconnected.
			if (server != null)
				VPNApp.AppState.VPNController.ConnectAsync(server, Loadable<Settings>.Instance.Protocol);
		}

		public static string FormattedDuration
		{
			get
			{
				var duration = VPNApp.AppState.VPNController.ConnectedDuration;
				// Hours come from TotalHours so they can exceed 24; for example, 26 h 5 min 9 s
				// shows as 26:05:09.
				return string.Format("{0:00}:{1:00}:{2:00}", (int)duration.TotalHours, duration.Minutes, duration.Seconds);
			}
		}

		public static string DisplayName(ConnectionType type)
		{
			switch (type)
			{
				case ConnectionType.L2TP_IPSEC:
					return "L2TP/IPsec";
				case ConnectionType.IKEV2:
					return "IKEv2";
				case ConnectionType.OPEN_VPN:
					return "OpenVPN";
				default:
					return type.ToString();
			}
		}
	}
}
