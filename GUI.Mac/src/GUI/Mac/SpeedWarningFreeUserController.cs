/*
 * Drives a panel loaded from the "SpeedWarningFreeUser" nib that offers an upgrade. The
 * constructor subscribes to locale changes so the button titles are re-localized, and AwakeFromNib
 * styles the buttons and wires all three of them to OnClose. The upgrade button first opens the
 * upgrade page through the website login. OnClose removes the locale subscription before raising
 * Close, so owners should listen to Close to take the panel down.
 */
using System;

using Foundation;
using AppKit;
using Util;
using VPNShared;
using Engine.Mac;
using GetText;
using UI;

namespace GUI.Mac
{
	[Register ("SpeedWarningFreeUserController")]
	public class SpeedWarningFreeUserController : NSViewController
	{
		public SpeedWarningFreeUserController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public SpeedWarningFreeUserController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public SpeedWarningFreeUserController () : base ("SpeedWarningFreeUser", NSBundle.MainBundle)
		{
			Initialize ();
		}

		public event EventHandler Close;

		/// <summary>
		/// Hides the base View with a typed one; the explicit cast throws if the nib's root view is
		/// not a SpeedWarningFreeUser.
		/// </summary>
		new public SpeedWarningFreeUser View {
			get {
				return (SpeedWarningFreeUser)base.View;
			}
		}

		[Outlet]
		NSButton CloseButton { get; set; }

		[Outlet]
		NSTextField Header { get; set; }

		[Outlet]
		NSTextField Message { get; set; }

		[Outlet]
		AppButton NoThanksButton { get; set; }

		[Outlet]
		AppButton UpgradeButton { get; set; }

		/// <summary>
		/// Kept in a field so OnClose can unsubscribe this exact delegate instance; removing a
		/// newly created lambda would not match it.
		/// </summary>
		EventHandler localeChanged;

		void Initialize ()
		{
			// Only the subscription happens here: constructors run before outlets are connected,
			// so the first InitText call waits for AwakeFromNib.
			localeChanged = (s,e) => InitText();
			L.LocaleChanged += localeChanged;
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			InitText ();

			UpgradeButton.Image = NSImage.ImageNamed ("button_arrow");

			// Zero alpha on the normal, active and highlight backgrounds leaves only the grey
			// title visible.
			NoThanksButton.BackgroundColor = Style.Color.FromRgba (0, 0, 0, 0);
			NoThanksButton.BackgroundActiveColor = Style.Color.FromRgba (0, 0, 0, 0);
			NoThanksButton.HighlightColor = Style.Color.FromRgba (0, 0, 0, 0);
			NoThanksButton.TextColor = Style.Color.FromRgba (185, 184, 185, 255);

			UpgradeButton.Activated += (s, e) => 
			{
				VPNApp.AppState.WebsiteLinks.LoginToWebsite(VPNShared.Website.VPN_URL.UPGRADE);
				OnClose();
			};

			NoThanksButton.Activated += (s, e) => 
			{
				OnClose();
			};

			CloseButton.Activated += (s, e) => 
			{
				OnClose();
			};
		}

		private void InitText()
		{
			UpgradeButton.Title = L._("UPGRADE NOW");
			NoThanksButton.Title = L._("I DON'T WANT A FASTER CONNECTION");
		}

		protected virtual void OnClose()
		{
			// Every close path goes through here, so after closing a locale change no longer
			// touches this controller's outlets.
			L.LocaleChanged -= localeChanged;
			var handler = Close;
			if (handler != null)
				handler(this, new EventArgs());
		}

		/// <summary>
		/// Disposes each connected outlet and nulls its property, so a repeated call skips outlets
		/// already released.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (CloseButton != null) {
				CloseButton.Dispose ();
				CloseButton = null;
			}

			if (Header != null) {
				Header.Dispose ();
				Header = null;
			}

			if (Message != null) {
				Message.Dispose ();
				Message = null;
			}

			if (NoThanksButton != null) {
				NoThanksButton.Dispose ();
				NoThanksButton = null;
			}

			if (UpgradeButton != null) {
				UpgradeButton.Dispose ();
				UpgradeButton = null;
			}
		}
	}
}
