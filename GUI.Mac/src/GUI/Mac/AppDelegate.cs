/*
 * Drives the app's window flow. After loading native libraries at launch, it opens the main window
 * when a session exists and the login window otherwise. It then switches between the two as logout
 * events and login success arrive. Logout and notification events are handled by hopping onto the
 * main thread before any window is touched. The login controller is created once and reused, and
 * its LoggedIn event leads back to ShowMain.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using Engine.Mac;
using Utilizr;
using Utilizr.Logging;
using VPNShared;

namespace GUI.Mac
{
	[Register("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		public LoginWindowController LoginWindowController { get; private set; }

		public override void DidFinishLaunching(NSNotification notification)
		{
			NativeLibLoader.LoadLibs();

			var appState = VPNApp.AppState;
			appState.LoggedOut += (sender, e) => BeginInvokeOnMainThread(() => ShowLogin(e.Message));
			appState.NotificationManager.ShowNotification += (message, hint) => BeginInvokeOnMainThread(() => ShowAlert(message));

			// the updater starts the new version with --relaunch from the helper tool, in the background
			if (Environment.GetCommandLineArgs().Contains("--relaunch"))
			{
				Log.Info("APP", "Relaunched after an update");
				// Relaunched copies are brought to the front so the updated app does not stay
				// hidden behind other apps.
				NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
			}

			if (appState.IsLoggedIn)
				ShowMain();
			else
				ShowLogin(null);
		}

		public override void WillTerminate(NSNotification notification)
		{
			VPNApp.PrepareToDestroy();
		}

		void ShowLogin(string reason)
		{
			MainWindowController.Instance?.Close();

			if (LoginWindowController == null)
			{
				LoginWindowController = new LoginWindowController();
				// Subscribed only when the controller is first created, so reusing it never adds a
				// second handler that would open the main window twice.
				LoginWindowController.LoggedIn += (sender, e) => ShowMain();
			}

			LoginWindowController.ShowWindow(this);
			LoginWindowController.Reset(reason);
		}

		void ShowMain()
		{
			LoginWindowController?.Close();

			// a new session starts on the home screen, also in the window of the last session
			var mainWindow = MainWindowController.Instance;
			if (mainWindow == null)
				mainWindow = new MainWindowController();
			else
				mainWindow.ShowQuickConnect();
			mainWindow.ShowWindow(this);

			if (Loadable<Settings>.Instance.ShowWelcomeTips)
				mainWindow.ShowWelcomeTips();
		}

		static void ShowAlert(string message)
		{
			var alert = new NSAlert();
			alert.MessageText = message;
			alert.AddButton(GetText.L._("OK"));
			alert.RunModal();
		}
	}
}
