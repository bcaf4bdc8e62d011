/*
 * Singleton controller for the screen that shows one VPN city: flag, names, map pin, connection
 * details and a ConnectButton that connects, disconnects or opens the upgrade page. SetCity stores
 * the city and calls UpdateUI, which rebuilds the layout and labels from City, the account and the
 * engine's VPN controller. AwakeFromNib wires the button and routes the controller's four state
 * events through HandleStateChange, which ignores servers outside City and moves UI work onto the
 * main thread. While connected, a one-second timer refreshes the duration label. City must be set
 * before the view loads, since AwakeFromNib calls UpdateUI.
 */
using System;

using AppKit;
using Foundation;
using CoreAnimation;
using CoreGraphics;

using VPNShared;
using VPNShared.Utils;
using Utilizr.Logging;

using EngineV = global::Engine.Mac.VPNApp;

using Util;
using System.Net;

namespace XIB
{
	[Register("ServerConnectViewController")]
	public class ServerConnectViewController : NSViewController, IViewControllerDisplayer
	{
		#region Singleton

		/// <summary>
		/// Created lazily on the first Instance access, using the nib-loading constructor.
		/// </summary>
		static ServerConnectViewController _instance;
		public static ServerConnectViewController Instance
		{
			get
			{
				return _instance ?? (_instance = new ServerConnectViewController());
			}
		}

		#endregion

		VPNCity City { get; set; }

		/// <summary>
		/// Non-null only while the repeating duration timer is scheduled; enableTimer and
		/// PrepareToRemoveLayout invalidate it and null it together.
		/// </summary>
		NSTimer _updateTimer;
		/// <summary>
		/// Both this and _titleDefaultPos capture titleContainer's nib frame in AwakeFromNib:
		/// HandleStateChange offsets from this one, UpdateUI from _titleDefaultPos.
		/// </summary>
		CGRect _initialTitleFrame = CGRect.Empty;
		CGRect _titleDefaultPos;

		#region Init

		ServerConnectViewController(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		ServerConnectViewController(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		ServerConnectViewController() : base("ServerConnectView", NSBundle.MainBundle)
		{
			Initialize();
		}

		void Initialize()
		{

		}

		#endregion

		/// <summary>
		/// Connects immediately only when asked and the plan allows the city. If this runs before
		/// the outlets exist, the exception from UpdateUI is swallowed, and AwakeFromNib later
		/// redraws from the stored City.
		/// </summary>
		public void SetCity(VPNCity city, bool autoConnect = false)
		{
			City = city;

			if (autoConnect && City.CanUseWithPlan)
				ConnectionHelper.Connect(City);

			try
			{
				UpdateUI();
			}
			catch (Exception ex) { }
		}

		/// <summary>
		/// MapUtil gives pixel coordinates on the map image's native size, which are scaled to the
		/// image view's frame; y is flipped from Bottom, and the pin is centred on the point unless
		/// MapPinType is "pin", which puts its base there. Example: map 1000×500 shown at 500×250
		/// from origin 0, point (400, 100), pin 20×30 gives x = 200 − 10 = 190 and y = 250 − 50 −
		/// 15 = 185.
		/// </summary>
		public void PrepareLayout()
		{
			updateDurationString();

			var map = new MapUtil();
			map.MapWidth = mapImage.Image.Size.Width;
			map.MapHeight = mapImage.Image.Size.Height;

			var point = map.ConvertLatLongToXY(City.Latitude, City.Longditude);

			nfloat height = -mapPin.Frame.Height / 2;
			if (Config.Instance.MapPinType == "pin")
				height = 0;

			(mapPin.Animator as NSImageView).Frame = new CGRect(Math.Round(point.X / map.MapWidth * mapImage.Frame.Width - mapPin.Frame.Width / 2), Math.Round(mapImage.Frame.Bottom - point.Y / map.MapHeight * mapImage.Frame.Height + height), Math.Round(mapPin.Frame.Size.Width), Math.Round(mapPin.Frame.Height));
		}

		/// <summary>
		/// Without this the repeating timer keeps calling updateDurationString after the view is
		/// gone.
		/// </summary>
		public void PrepareToRemoveLayout()
		{
			if (_updateTimer != null)
			{
				_updateTimer.Invalidate();
				_updateTimer = null;
			}
		}

		/// <summary>
		/// Shows or hides the duration fields together with the timer; the null check stops
		/// repeated enable calls from scheduling a second timer.
		/// </summary>
		void enableTimer(bool enable)
		{
			if (enable)
			{
				durationLabel.Hidden = false;
				durationTitle.Hidden = false;
				
				if (_updateTimer == null)
				{
					_updateTimer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromSeconds(1), timer =>
					{
						updateDurationString();
					});
				}
			}
			else
			{
				durationLabel.Hidden = true;
				durationTitle.Hidden = true;

				if (_updateTimer != null)
				{
					_updateTimer.Invalidate();
					_updateTimer = null;
				}
			}
		}

		void updateDurationString()
		{
			// Only the Seconds component of ConnectedDuration is tested; a negative value there
			// blanks the label.
			if (EngineV.AppState.VPNController.ConnectedDuration.Seconds >= 0)
			{
				durationLabel.StringValue = ConnectionHelper.FormattedDuration;
			}
			else
			{
				durationLabel.StringValue = "";
			}
		}

		public string NotInPlanMessage
		{
			get
			{
				return GetText.L._("To connect to this server location, you need to upgrade your {0} account.", Config.Instance.BrandName);
			}
		}

		public string DiscountMessage
		{
			get
			{
				// DiscountPercentage is a whole percent; dividing by 100 suits the {0:0%} format,
				// so 25 becomes 0.25 and prints as "25%".
				return GetText.L._("Get {0:0%} off today", Account.Instance.DiscountPercentage / 100.0);
			}
		}

		public double ConvertToRadians(double angle)
		{
			// Multiplies by π/180, so 180 degrees gives π.
			return  0.017453292519943295 * angle;
		}

		#region NSViewController Overrides

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			_titleDefaultPos = this.titleContainer.Frame;

			this.View.Layer.BackgroundColor = NSColor.White.CGColor;

			// Sizes the pin view to its image so the centring in PrepareLayout uses the real pin
			// size.
			this.mapPin.SetFrameSize(mapPin.Image.Size);

			// For a city in the plan, a click while connected to one of its servers disconnects,
			// while connected elsewhere switches here, and while disconnected connects; the
			// transitional states ignore the click. A city outside the plan opens the upgrade page
			// instead.
			connectButton.Clicked += (sender, e) =>
			{
				if (City.CanUseWithPlan)
				{
					switch (EngineV.AppState.VPNController.ConnectionState)
					{
						case ConnectionState.Connected:
							
							if (City.GetServers().Contains(EngineV.AppState.VPNController.CurrentServer()))
							{
								EngineV.AppState.VPNController.DisconnectAsync();
							}
							else
							{
								ConnectionHelper.Connect(City);
							}

							break;
						case ConnectionState.Connecting:
							break;
						case ConnectionState.Disconnected:

							ConnectionHelper.Connect(City);

							break;
						case ConnectionState.Disconnecting:
							break;
						default:
							break;
					}
				}
				else
				{
					EngineV.AppState.WebsiteLinks.LoginToWebsite(VPNShared.Website.VPN_URL.UPGRADE);
				}
			};

			var vpnController = EngineV.AppState.VPNController;

			// Errors are only logged; the button follows the other state events.
			vpnController.ConnectError += (sender, server, ex) =>
			{
				Log.Info(ex.ToString());
			};

			vpnController.Connecting += (sender, server, ex) =>
			{
				HandleStateChange(server, ConnectionState.Connecting);
			};

			vpnController.Connected += (sender, server, ex) =>
			{
				HandleStateChange(server, ConnectionState.Connected);
			};

			vpnController.Disconnecting += (sender, server, ex) =>
			{
				HandleStateChange(server, ConnectionState.Disconnecting);
			};

			vpnController.Disconnected += (sender, server, ex) =>
			{
				HandleStateChange(server, ConnectionState.Disconnected);
			};

			_initialTitleFrame = titleContainer.Frame;

			// Goes through InvokeOnMainThread so AppKit is touched on the main thread, whichever
			// thread raises the event.
			EngineV.AppState.AccountDataUpdated += (sender, e) =>
			{
				InvokeOnMainThread(UpdateSpeedLimitLabel);
			};

			UpdateUI();
		}

		void UpdateSpeedLimitLabel()
		{
			// Trial accounts show a fixed 2 Mbps; 2 is both the plural count and the format
			// argument.
			speedLimitLabel.StringValue = Account.Instance.IsTrial ? GetText.L._p("{0}Mbps", "{0}Mbps", 2, 2) : GetText.L._("Unlimited");
		}

		/// <summary>
		/// Resets server and IP to N/A and hides the duration; connected details come back only
		/// through HandleStateChange, when the current server belongs to City.
		/// </summary>
		void UpdateUI()
		{
			PrepareLayout();

			// left side
			flagImage.Image = NSImage.ImageNamed(string.Format("flag_{0}_large", City.CountryCode.ToLower()));
			titleLabel.StringValue = City.City;
			subtitleLabel.StringValue = City.CountryName;

			serverLabel.StringValue = GetText.L._("N/A");
			ipLabel.StringValue = GetText.L._("N/A");

			protocolLabel.StringValue = ConnectionHelper.DisplayName(Settings.Instance.Protocol);

			UpdateSpeedLimitLabel();

			durationLabel.Hidden = true;
			durationTitle.Hidden = true;

			populateIP();

			// right side
			upgradeMessageLbl.StringValue = NotInPlanMessage;
			// The upgrade text shows only outside the plan, and the discount also needs
			// HasDiscount; Hidden is set through the Animator proxies so the change animates.
			discountLabel.StringValue = DiscountMessage.ToUpper();
			(upgradeMessageLbl.Animator as NSTextField).Hidden = City.CanUseWithPlan;
			(discountLabel.Animator as NSTextField).Hidden = City.CanUseWithPlan || !HasDiscount;

			fieldsContainer.Hidden = true;

			var titleV = titleContainer.Animator as NSView;

			connectButton.AlphaValue = 1;

			// Outside the plan the button shows the upgrade look and the title moves up 50 points
			// from its nib position.
			if (!City.CanUseWithPlan)
			{
				connectButton.SetUpgradeMode();
				var _newTitleFrame = new CGRect(_titleDefaultPos.Location, _titleDefaultPos.Size);
				_newTitleFrame.Offset(0, 50);
				titleV.Frame = _newTitleFrame;
			}
			else
			{
				var currServer = EngineV.AppState.VPNController.CurrentServer();
				if (currServer != null && City.GetServers().Contains(currServer))
				{
					HandleStateChange(EngineV.AppState.VPNController.CurrentServer(), EngineV.AppState.VPNController.ConnectionState);
				}
				else
				{
					// A connection to another city still in progress dims this button to half
					// opacity; HandleStateChange restores full opacity on any later state other
					// than Connecting.
					switch (EngineV.AppState.VPNController.ConnectionState)
					{
						case ConnectionState.Connecting:
							connectButton.AlphaValue = 0.5f;
							break;
						default:
							break;
					}

					connectButton.setState(ConnectionState.Disconnected);
					titleV.Frame = _titleDefaultPos;
				}
			}
		}

		/// <summary>
		/// Runs on whichever thread raised the event. Opacity is reset for every server, so a dim
		/// from UpdateUI clears; the rest applies only to City's servers within the plan. Connected
		/// moves the title up 85 points, shows the fields and the upper-cased server name, and
		/// looks up the IP; other states restore the title and hide the fields.
		/// </summary>
		void HandleStateChange(VPNServer server, ConnectionState newState)
		{
			InvokeOnMainThread(() =>
					{
						if (newState != ConnectionState.Connecting)
							connectButton.AlphaValue = 1;
					});

			if (!City.GetServers().Contains(server))
				return;

			if (!City.CanUseWithPlan)
				return;

			InvokeOnMainThread(() => 
				{
					connectButton.setState(newState);

					var titleV = titleContainer.Animator as NSView;

					if (newState == ConnectionState.Connected)
					{
						var newTitleFrame = new CGRect(_initialTitleFrame.Location, _initialTitleFrame.Size);
						newTitleFrame.Offset(0, 85);

						titleV.Frame = newTitleFrame;
						fieldsContainer.Hidden = false;

						serverLabel.StringValue = server.ServerName.ToUpper();

						populateIP();
					}
					else
					{
						fieldsContainer.Hidden = true;
						titleV.Frame = _initialTitleFrame;
					}

					enableTimer(newState == ConnectionState.Connected);
				});
		}

		/// <summary>
		/// Shows the first DNS address of the current server's host name; a failed lookup or an
		/// empty list leaves the label as it was, N/A after UpdateUI. The City check keeps another
		/// city's address off this screen.
		/// </summary>
		async void populateIP()
		{
			var server = EngineV.AppState.VPNController.CurrentServer();

			if (server == null || !City.GetServers().Contains(server))
				return;

			IPHostEntry hostEntry;
			try { hostEntry = await Dns.GetHostEntryAsync(server.ServerName); }
			catch (Exception) { return; }

			if (hostEntry.AddressList.Length > 0)
			{
				var ip = hostEntry.AddressList[0];
				ipLabel.StringValue = ip.ToString();
			}
		}

		/// <summary>
		/// True for any positive percentage; zero or less hides the discount label.
		/// </summary>
		public bool HasDiscount => Account.Instance.DiscountPercentage > 0;

		/// <summary>
		/// The cast throws if the nib's root view is not a ServerConnectView.
		/// </summary>
		public new ServerConnectView View => (ServerConnectView)base.View;

		//Strongly typed view accessor
		#endregion

		[Outlet]
		global::View.ConnectButton connectButton { get; set; }

		[Outlet]
		NSTextField discountLabel { get; set; }

		[Outlet]
		NSTextField durationLabel { get; set; }

		[Outlet]
		NSTextField durationTitle { get; set; }

		[Outlet]
		NSView fieldsContainer { get; set; }

		[Outlet]
		NSImageView flagImage { get; set; }

		[Outlet]
		NSTextField ipLabel { get; set; }

		[Outlet]
		NSImageView mapImage { get; set; }

		[Outlet]
		NSImageView mapPin { get; set; }

		[Outlet]
		NSTextField protocolLabel { get; set; }

		[Outlet]
		NSTextField serverLabel { get; set; }

		[Outlet]
		NSTextField speedLimitLabel { get; set; }

		[Outlet]
		NSTextField subtitleLabel { get; set; }

		[Outlet]
		NSView titleContainer { get; set; }

		[Outlet]
		NSTextField titleLabel { get; set; }

		[Outlet]
		NSTextField upgradeMessageLbl { get; set; }

		/// <summary>
		/// Disposes and clears each outlet; the null checks make a repeat call harmless.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (connectButton != null)
			{
				connectButton.Dispose();
				connectButton = null;
			}

			if (discountLabel != null)
			{
				discountLabel.Dispose();
				discountLabel = null;
			}

			if (durationLabel != null)
			{
				durationLabel.Dispose();
				durationLabel = null;
			}

			if (durationTitle != null)
			{
				durationTitle.Dispose();
				durationTitle = null;
			}

			if (fieldsContainer != null)
			{
				fieldsContainer.Dispose();
				fieldsContainer = null;
			}

			if (flagImage != null)
			{
				flagImage.Dispose();
				flagImage = null;
			}

			if (ipLabel != null)
			{
				ipLabel.Dispose();
				ipLabel = null;
			}

			if (mapImage != null)
			{
				mapImage.Dispose();
				mapImage = null;
			}

			if (mapPin != null)
			{
				mapPin.Dispose();
				mapPin = null;
			}

			if (protocolLabel != null)
			{
				protocolLabel.Dispose();
				protocolLabel = null;
			}

			if (serverLabel != null)
			{
				serverLabel.Dispose();
				serverLabel = null;
			}

			if (subtitleLabel != null)
			{
				subtitleLabel.Dispose();
				subtitleLabel = null;
			}

			if (titleContainer != null)
			{
				titleContainer.Dispose();
				titleContainer = null;
			}

			if (titleLabel != null)
			{
				titleLabel.Dispose();
				titleLabel = null;
			}

			if (upgradeMessageLbl != null)
			{
				upgradeMessageLbl.Dispose();
				upgradeMessageLbl = null;
			}

			if (speedLimitLabel != null)
			{
				speedLimitLabel.Dispose();
				speedLimitLabel = null;
			}
		}
	}
}
