/*
 * Shows a short carousel of tips, each pairing an icon name with a localized header and text.
 * AwakeFromNib builds the tip array, styles the buttons, then hands paging to the page indicator.
 * The Next button only advances the indicator, and the indicator's SelectionChanged event is what
 * calls SetCurrentTip, so the displayed tip always follows the indicator. Both the "got it" and
 * close buttons raise Close. Texts are localized once, when the nib awakes, and nothing here
 * refreshes them on a locale change.
 */
using System;

using Foundation;
using AppKit;
using Util;
using Engine.Mac;
using VPNShared;
using GetText;
using UI;

namespace GUI.Mac
{
	[Register ("WelcomeTipsController")]
	public class WelcomeTipsController : NSViewController
	{
		/// <summary>
		/// Null until InitText runs in AwakeFromNib; the indicator count and SetCurrentTip both
		/// read it.
		/// </summary>
		private Tip[] _tips;

		public WelcomeTipsController (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public WelcomeTipsController (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public WelcomeTipsController () : base ("WelcomeTips", NSBundle.MainBundle)
		{
			Initialize ();
		}

		/// <summary>
		/// Icon is an image resource name passed to NSImage.ImageNamed; header and content are
		/// already-localized strings.
		/// </summary>
		class Tip
		{
			public Tip(string icon, string header, string content)
			{
				TipIcon = icon;
				TipHeader = header;
				TipContent = content;
			}

			public string TipIcon { get; set; }
			public string TipHeader { get; set; }
			public string TipContent { get; set; }
		}

		public event EventHandler Close;

		/// <summary>
		/// Typed shortcut over the base View; the cast throws if the nib's view is another type.
		/// </summary>
		new public WelcomeTips View {
			get {
				return (WelcomeTips)base.View;
			}
		}

		[Outlet]
		NSView TipsBox { get; set; }

		[Outlet]
		NSButton TipsClose { get; set; }

		[Outlet]
		NSTextField TipsContent { get; set; }

		[Outlet]
		NSButton TipsGotIt { get; set; }

		[Outlet]
		NSTextField TipsHeader { get; set; }

		[Outlet]
		NSImageView TipsIcon { get; set; }

		[Outlet]
		NSImageView TipsLogo { get; set; }

		[Outlet]
		NSButton TipsNext { get; set; }

		[Outlet]
		AppPageIndicator TipsPageIndicator { get; set; }

		void Initialize ()
		{

		}

		private void InitText()
		{
			// Each L._ call is evaluated now, so the tips keep the locale current at awake time.
			_tips = new Tip[] {
				new Tip("tips_wallet", L._("Online Banking"), L._("When banking online, use VPN servers in your country. Otherwise, your bank may think it's fraudulent activity and block your account.")),
				new Tip("tips_email", L._("Sensitive Data"), L._("When accessing email, or other websites that could contain sensitive information, be aware your access may be limited by the provider due to the request coming from a different country's IP address.")),
				new Tip("tips_wifi", L._("Public Wi-Fi"), L._("Connecting to VPN is highly recommended on public Wi-Fi. This will encrypt all your web traffic and prevent snoopers or hackers seeing what you are doing.")),
			};

			// "Got it" gets the default green fill with white text; Next gets a clear fill with
			// blue text.
			ButtonHelper.CreateDefaultAppButton(TipsGotIt, L._("OK, GOT IT!"));
			ButtonHelper.CreateDefaultAppButton(TipsNext, NSColor.Clear, L._("NEXT"), ColorHelper.BLUE_COLOR);
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			InitText();

			TipsGotIt.Activated += (s, e) => 
			{
				OnClose();
			};

			TipsClose.Activated += (s, e) => 
			{
				OnClose();
			};

			TipsNext.Activated += (s, e) =>
			{
				TipsPageIndicator.Next();
			};

			TipsPageIndicator.SelectionChanged += (s, e) =>
			{
				SetCurrentTip(e.NewSelectedIndex);
			};
				
			// The handlers are attached first and the count is set before the index, so index 0 is
			// in range when selection is assigned.
			TipsPageIndicator.IndicatorCount = _tips.Length;
			TipsPageIndicator.SelectedIndex = 0;
		}

		/// <summary>
		/// Out-of-range indexes are ignored and the current tip stays; with three tips, index 3 or
		/// -1 changes nothing.
		/// </summary>
		void SetCurrentTip(nint index)
		{
			if(index >= 0 && index < _tips.Length)
			{
				var tip = _tips[index];

				TipsHeader.StringValue = tip.TipHeader;
				TipsContent.StringValue = tip.TipContent;

				TipsIcon.Image = NSImage.ImageNamed(tip.TipIcon);
			}
		}

		protected virtual void OnClose()
		{
			var handler = Close;
			if (handler != null)
				handler(this, new EventArgs());
		}

		void ReleaseDesignerOutlets ()
		{
			if (TipsBox != null) {
				TipsBox.Dispose ();
				TipsBox = null;
			}

			if (TipsClose != null) {
				TipsClose.Dispose ();
				TipsClose = null;
			}

			if (TipsContent != null) {
				TipsContent.Dispose ();
				TipsContent = null;
			}

			if (TipsGotIt != null) {
				TipsGotIt.Dispose ();
				TipsGotIt = null;
			}

			if (TipsHeader != null) {
				TipsHeader.Dispose ();
				TipsHeader = null;
			}

			if (TipsIcon != null) {
				TipsIcon.Dispose ();
				TipsIcon = null;
			}

			if (TipsLogo != null) {
				TipsLogo.Dispose ();
				TipsLogo = null;
			}

			if (TipsNext != null) {
				TipsNext.Dispose ();
				TipsNext = null;
			}

			if (TipsPageIndicator != null) {
				TipsPageIndicator.Dispose ();
				TipsPageIndicator = null;
			}
		}
	}
}
