/*
 * Runs the login window, which switches between logging in and creating an account, and installs
 * the VPN helper first when none is present. The mode flag decides which fields show and which
 * label and action the connect button takes. UpdateMode redraws all of that and is called after
 * every change of mode, message or helper state. Submit validates the fields, starts the matching
 * asynchronous call and ends it on the main thread. Success raises LoggedIn and failure shows the
 * exception's message, while the busy flag drops clicks during a request.
 */
using System;

using Foundation;
using AppKit;
using Engine.Mac;
using GetText;
using Utilizr;
using VPNShared;
using VPNShared.Website;

namespace GUI.Mac
{
	[Register ("LoginWindowController")]
	public class LoginWindowController : NSWindowController
	{
		/// <summary>
		/// True while the sign-up form, with its name field, is shown.
		/// </summary>
		bool _signupMode;
		/// <summary>
		/// Set when Submit starts a request and cleared when its callback runs on the main thread;
		/// covers both login and sign-up.
		/// </summary>
		bool _busy;

		#region Constructors

		// Called when created from unmanaged code
		public LoginWindowController (IntPtr handle) : base (handle)
		{
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public LoginWindowController (NSCoder coder) : base (coder)
		{
		}

		// Call to load from the XIB/NIB file
		public LoginWindowController () : base ("LoginWindow")
		{
		}

		#endregion

		[Outlet]
		NSTextField emailField { get; set; }

		[Outlet]
		NSSecureTextField passwordField { get; set; }

		[Outlet]
		NSTextField nameField { get; set; }

		[Outlet]
		NSTextField messageLabel { get; set; }

		[Outlet]
		global::View.ConnectButton connectButton { get; set; }

		[Outlet]
		NSButton forgotPasswordButton { get; set; }

		[Outlet]
		NSButton signupLinkButton { get; set; }

		[Outlet]
		NSButton switchModeButton { get; set; }

		public event EventHandler LoggedIn;

		//strongly typed window accessor
		public new LoginWindow Window
		{
			get
			{
				return (LoginWindow)base.Window;
			}
		}

		/// <summary>
		/// A helper version of 0 or less counts as no helper installed, which puts the connect
		/// button into install mode.
		/// </summary>
		bool HelperInstalled => VPNApp.HelperClient.HelperToolVersion > 0;

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			Window.Title = Loadable<Config>.Instance.BrandName;
			emailField.StringValue = Loadable<Details>.Instance.EmailAddress ?? string.Empty;

			connectButton.Clicked += (sender, e) => Submit();
			forgotPasswordButton.Activated += (sender, e) => VPNApp.AppState.WebsiteLinks.LoginToWebsite(VPN_URL.FORGOT_PASSWORD);
			signupLinkButton.Activated += (sender, e) => VPNApp.AppState.WebsiteLinks.LoginToWebsite(VPN_URL.SIGNUP);
			switchModeButton.Activated += (sender, e) =>
			{
				_signupMode = !_signupMode;
				ShowMessage(null);
				UpdateMode();
			};

			UpdateMode();
		}

		// shown again: in login mode, with the reason of a logout; the helper may have gone meanwhile
		public void Reset(string message)
		{
			_signupMode = false;
			ShowMessage(message);
			UpdateMode();
		}

		void ShowMessage(string message)
		{
			messageLabel.StringValue = message ?? string.Empty;
			messageLabel.Hidden = string.IsNullOrEmpty(message);
		}

		void UpdateMode()
		{
			nameField.Hidden = !_signupMode;
			switchModeButton.Title = _signupMode ? L._("I already have an account") : L._("Create an account");

			// A missing helper outranks the mode: nothing can be submitted until it is installed.
			if (!HelperInstalled)
				connectButton.MakeInstallMode();
			else if (_signupMode)
				connectButton.MakeSignupMode();
			else
				connectButton.MakeLoginMode();
		}

		void Submit()
		{
			if (_busy)
				return;

			if (!HelperInstalled)
			{
				// On success the message clears and UpdateMode leaves install mode, so the next
				// click submits the form.
				ShowMessage(Setup.InstallVPNHelperTool() ? null : L._("The VPN helper could not be installed."));
				UpdateMode();
				return;
			}

			var email = emailField.StringValue.Trim();
			var password = passwordField.StringValue;
			var name = nameField.StringValue.Trim();
			// The password is not trimmed, so spaces count as content; the name is required only
			// in sign-up mode.
			if (email.Length == 0 || password.Length == 0 || (_signupMode && name.Length == 0))
			{
				ShowMessage(_signupMode ? L._("Please enter your name, e-mail address and password.") : L._("Please enter your e-mail address and password."));
				return;
			}

			_busy = true;
			ShowMessage(null);
			// The mode is captured so the callback ends the same call it started, even if the user
			// switches mode meanwhile.
			var signup = _signupMode;
			connectButton.StartLoading(signup ? L._("CREATING ACCOUNT") : L._("LOGGING IN"));

			// All flag and field updates in the callback are marshalled back to the main thread.
			AsyncCallback done = result => InvokeOnMainThread(() =>
			{
				_busy = false;
				try
				{
					// A failed request surfaces as an exception from the End call; its message is
					// shown and LoggedIn is not raised.
					if (signup)
						VPNApp.AppState.EndCreateAccount(result);
					else
						VPNApp.AppState.EndLoginAsync(result);
				}
				catch (Exception ex)
				{
					ShowMessage(ex.Message);
					UpdateMode();
					return;
				}

				passwordField.StringValue = string.Empty;
				UpdateMode();
				LoggedIn?.Invoke(this, EventArgs.Empty);
			});

			if (signup)
				VPNApp.AppState.CreateAccountAsync(name, email, password, done);
			else
				VPNApp.AppState.LoginAsync(email, password, done);
		}

		void ReleaseDesignerOutlets()
		{
			if (emailField != null)
			{
				emailField.Dispose();
				emailField = null;
			}

			if (passwordField != null)
			{
				passwordField.Dispose();
				passwordField = null;
			}

			if (nameField != null)
			{
				nameField.Dispose();
				nameField = null;
			}

			if (messageLabel != null)
			{
				messageLabel.Dispose();
				messageLabel = null;
			}

			if (connectButton != null)
			{
				connectButton.Dispose();
				connectButton = null;
			}

			if (forgotPasswordButton != null)
			{
				forgotPasswordButton.Dispose();
				forgotPasswordButton = null;
			}

			if (signupLinkButton != null)
			{
				signupLinkButton.Dispose();
				signupLinkButton = null;
			}

			if (switchModeButton != null)
			{
				switchModeButton.Dispose();
				switchModeButton = null;
			}
		}
	}
}
