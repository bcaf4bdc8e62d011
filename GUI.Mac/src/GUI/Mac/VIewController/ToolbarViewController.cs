/*
 * Wires the toolbar buttons of the main window. Home and settings switch the window's content, and
 * account and help open website pages. Update shows the updater and starts an update check marked
 * as user-initiated. The home button is disabled while the quick-connect screen shows and
 * re-enabled when it hides, driven by the window's events. Every handler goes through
 * MainWindowController.Instance, so the main window must exist when the toolbar loads from its
 * nib.
 */
using System;
using Foundation;
using AppKit;
using Engine.Mac;
using VPNShared;
using VPNShared.Website;

namespace GUI.Mac.VIewController
{
    [Register("ToolbarViewController")]
    public class ToolbarViewController : NSViewController
    {
        #region Constructors

        // Called when created from unmanaged code
        public ToolbarViewController(IntPtr handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ToolbarViewController(NSCoder coder)
            : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public ToolbarViewController()
            : base("ToolbarView", NSBundle.MainBundle)
        {
        }

        #endregion

        [Outlet]
        NSButton homeButton { get; set; }

        [Outlet]
        NSButton settingsButton { get; set; }

        [Outlet]
        NSButton updateButton { get; set; }

        [Outlet]
        NSButton accountButton { get; set; }

        [Outlet]
        NSButton helpButton { get; set; }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            homeButton.Activated += (sender, e) => MainWindowController.Instance.ShowQuickConnect();
            settingsButton.Activated += (sender, e) => MainWindowController.Instance.ShowSettings();
            accountButton.Activated += (sender, e) => VPNApp.AppState.WebsiteLinks.LoginToWebsite(VPN_URL.ACCOUNT);
            helpButton.Activated += (sender, e) => VPNApp.AppState.WebsiteLinks.LoginToWebsite(VPN_URL.HELP);
            // Shows the updater first, then starts the check; isUserAction marks the check as
            // requested from this button.
            updateButton.Activated += (sender, e) =>
            {
                MainWindowController.Instance.ShowUpdater();
                VPNApp.AppState.UpdateManager.CheckForUpdatesAsync(Settings.Instance.ReleaseStream, isUserAction: true);
            };

            // Subscribed once at nib load, so the button keeps the state set in the nib until the
            // first show or hide event arrives.
            MainWindowController.Instance.QuickConnectDidShow += (sender, e) => homeButton.Enabled = false;
            MainWindowController.Instance.QuickConnectDidHide += (sender, e) => homeButton.Enabled = true;
        }

        void ReleaseDesignerOutlets()
        {
            if (homeButton != null)
            {
                homeButton.Dispose();
                homeButton = null;
            }

            if (settingsButton != null)
            {
                settingsButton.Dispose();
                settingsButton = null;
            }

            if (updateButton != null)
            {
                updateButton.Dispose();
                updateButton = null;
            }

            if (accountButton != null)
            {
                accountButton.Dispose();
                accountButton = null;
            }

            if (helpButton != null)
            {
                helpButton.Dispose();
                helpButton = null;
            }
        }
    }
}
