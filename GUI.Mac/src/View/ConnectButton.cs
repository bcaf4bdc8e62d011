/*
 * A rounded, clickable view whose look is set by a title text field and an image view, both
 * outlets from the nib, restyled together by one of several mode methods. AwakeFromNib rounds the
 * corners, centres the image layer's anchor and starts in the Disconnected look. After that,
 * setState maps each connection state to a text, icon and background colour, and the other
 * Make/Set methods give fixed looks for upgrade, login, sign-up, install and quick connect.
 * Loading and transitional looks spin the icon with a repeating Core Animation rotation, and other
 * looks remove it. A mouse-up raises Clicked, and Cursor is shown over the whole bounds.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

using Foundation;
using AppKit;
using CoreGraphics;
using CoreAnimation;
using CoreText;
using Util;

namespace View
{
	[Register("ConnectButton")]
	public class ConnectButton : NSView
	{
		/// <summary>
		/// Binds AppKit's C function that fills a rect with a compositing operation; StartLoading
		/// uses it to tint the spinner image.
		/// </summary>
		[DllImport("/System/Library/Frameworks/AppKit.framework/AppKit", EntryPoint = "NSRectFillUsingOperation")]
		static extern void NSRectFillUsingOperation(CGRect rect, int op);

		/// <summary>
		/// Applied over the whole bounds by ResetCursorRects; null falls back to NSView's default
		/// cursor rects.
		/// </summary>
		public NSCursor Cursor { get; set; } = NSCursor.PointingHandCursor;

		#region Constructors

		public ConnectButton(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public ConnectButton(NSCoder coder) : base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		#endregion

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			// Half the height as radius gives a pill shape: a 40-point-high button gets radius 20,
			// so each end is a semicircle.
			Layer.CornerRadius = Frame.Height / 2;
			Layer.BackgroundColor = NSColor.Clear.FromHex(VPNShared.Config.Instance.LoginButtonColour).CGColor;

			// Rotation needs the anchor at (0.5, 0.5); the position is set to the frame's midpoint
			// first so moving the anchor does not shift the image on screen.
			image.Layer.Position = new CGPoint(image.Frame.GetMidX(), image.Frame.GetMidY());
			image.Layer.AnchorPoint = new CGPoint(0.5, 0.5);

			// Gives the button text and colour before any state event arrives.
			setState(VPNShared.ConnectionState.Disconnected);
		}

		/// <summary>
		/// Sets title, icon, background and spin for one connection state; any other enum value
		/// leaves the button unchanged. It never resets title.TextColor, so a colour set by a
		/// login-style mode stays.
		/// </summary>
		public void setState(VPNShared.ConnectionState state)
		{
			switch (state)
			{
				case VPNShared.ConnectionState.Connected:

					title.StringValue = GetText.L._("DISCONNECT");
					image.Image = NSImage.ImageNamed("button_block");
                    Layer.BackgroundColor = Util.ColorHelper.RED_COLOR.CGColor;
					SetImageSpinning(false);
					break;

				case VPNShared.ConnectionState.Connecting:

					title.StringValue = GetText.L._("CONNECTING");
                    Layer.BackgroundColor = Util.ColorHelper.AMBER_COLOR.CGColor;
					image.Image = NSImage.ImageNamed("button_loading");
					SetImageSpinning(true);
					break;

				// Shares the amber, spinning look of Connecting and differs only in text.
				case VPNShared.ConnectionState.Disconnecting:

					title.StringValue = GetText.L._("DISCONNECTING");
					Layer.BackgroundColor = Util.ColorHelper.AMBER_COLOR.CGColor;
					image.Image = NSImage.ImageNamed("button_loading");
					SetImageSpinning(true);
					break;

				case VPNShared.ConnectionState.Disconnected:

					title.StringValue = GetText.L._("CONNECT");
					Layer.BackgroundColor = Util.ColorHelper.GREEN_COLOR.CGColor;
					image.Image = NSImage.ImageNamed("button_arrow");
					SetImageSpinning(false);
					break;
			}
		}

		public void SetUpgradeMode()
		{
			title.StringValue = GetText.L._("UPGRADE");
			image.Image = NSImage.ImageNamed("button_arrow");
			SetImageSpinning(false);
            Layer.BackgroundColor = Util.ColorHelper.GREEN_COLOR.CGColor;
		}

		public void MakeLoginMode()
		{
			title.StringValue = GetText.L._("LOGIN");
			title.TextColor = NSColor.Clear.FromHex(VPNShared.Config.Instance.LoginButtonTextColour);
			image.Image = NSImage.ImageNamed("login_button_arrow");
			SetImageSpinning(false);
			Layer.BackgroundColor = NSColor.Clear.FromHex(VPNShared.Config.Instance.LoginButtonColour).CGColor;
		}

		public void MakeSignupMode()
		{
			title.StringValue = GetText.L._("SIGN UP");
            title.TextColor = NSColor.Clear.FromHex(VPNShared.Config.Instance.LoginButtonTextColour);
			image.Image = NSImage.ImageNamed("login_button_arrow");
			SetImageSpinning(false);
			Layer.BackgroundColor = NSColor.Clear.FromHex(VPNShared.Config.Instance.LoginButtonColour).CGColor;
		}	

		public void MakeInstallMode()
		{
			title.StringValue = GetText.L._("INSTALL");
			title.TextColor = NSColor.Clear.FromHex(VPNShared.Config.Instance.LoginButtonTextColour);
			image.Image = NSImage.ImageNamed("login_button_arrow");
			SetImageSpinning(false);
			Layer.BackgroundColor = NSColor.Clear.FromHex(VPNShared.Config.Instance.LoginButtonColour).CGColor;
		}

		/// <summary>
		/// The title is shown as passed, without localisation, and the background colour is left as
		/// it was.
		/// </summary>
		public void StartLoading(string title, NSColor tintColor = null)
		{
			this.title.StringValue = title;

			if (tintColor != null)
			{
				// A copy of the named image is drawn into, so the cached instance that ImageNamed
				// returns elsewhere keeps its colours.
				var imgCopy = NSImage.ImageNamed("button_loading").Copy() as NSImage;

				// LockFocus makes the image the drawing target for SetFill and the fill;
				// SourceAtop paints only where the image already has pixels, so its shape is kept.
				imgCopy.LockFocus();
				tintColor.SetFill();
				NSRectFillUsingOperation(new CGRect(0, 0, imgCopy.Size.Width, imgCopy.Size.Height), (int)NSCompositingOperation.SourceAtop);
				imgCopy.UnlockFocus();

				image.Image = imgCopy;
			}
			else
			{
				image.Image = NSImage.ImageNamed("button_loading");
			}

			SetImageSpinning(true);
		}

		public void SetQuickConnectMode()
		{
			title.StringValue = GetText.L._("QUICK CONNECT");
			image.Image = NSImage.ImageNamed("button_arrow");
			SetImageSpinning(false);
			Layer.BackgroundColor = Util.ColorHelper.GREEN_COLOR.CGColor;
		}

		/// <summary>
		/// Stopping removes the animation by its key. Starting re-centres the anchor, then adds a
		/// full turn (0 to 2π) lasting one second and repeating float.MaxValue times; adding under
		/// the same key "spin" replaces a running spin instead of stacking.
		/// </summary>
		void SetImageSpinning(bool spinning)
		{
			if (!spinning)
			{
				image.Layer.RemoveAnimation("spin");
				return;
			}

			image.Layer.Position = new CGPoint(image.Frame.GetMidX(), image.Frame.GetMidY());
			image.Layer.AnchorPoint = new CGPoint(0.5, 0.5);

			CABasicAnimation rotationAnimation = new CABasicAnimation();
			rotationAnimation.KeyPath = "transform.rotation";
			rotationAnimation.To = NSNumber.FromDouble(2 * Math.PI);
			rotationAnimation.From = NSNumber.FromFloat(0);
			rotationAnimation.RepeatCount = float.MaxValue;
			rotationAnimation.Duration = 1;
			image.Layer.AddAnimation(rotationAnimation, "spin");
		}

		/// <summary>
		/// Any mouse-up in the view, after the base handling, raises Clicked with null event args;
		/// it is raised in every mode.
		/// </summary>
		public override void MouseUp(NSEvent theEvent)
		{
			base.MouseUp(theEvent);

			if (Clicked != null)
				Clicked(this, null);
		}

		public event EventHandler Clicked;
		public override void ResetCursorRects()
		{
			if (Cursor != null)
				this.AddCursorRect(this.Bounds, Cursor);
			else
				base.ResetCursorRects();
		}

		/// <summary>
		/// Nib outlets; they are null until the nib loads, so the mode methods need AwakeFromNib to
		/// have run.
		/// </summary>
		[Outlet]
		NSImageView image { get; set; }

		[Outlet]
		NSTextField title { get; set; }

		/// <summary>
		/// Disposes and clears both outlets; the null checks make a repeat call harmless.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (title != null)
			{
				title.Dispose();
				title = null;
			}

			if (image != null)
			{
				image.Dispose();
				image = null;
			}
		}
	}
}
