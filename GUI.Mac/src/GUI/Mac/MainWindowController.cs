/*
 * Hosts the main window: AwakeFromNib styles the window, embeds the toolbar and side menu
 * controllers, prepares a hidden update overlay and update box, shows the quick-connect page and
 * subscribes to updater, window and VPN events. The content area holds one page at a time.
 * ShowQuickConnect, ShowCity and ShowSettings each swap that page through ReplaceContentView and
 * then set ShowingQuickConnect, whose setter raises QuickConnectDidShow or QuickConnectDidHide
 * only when the value changes. Every page switch also sets SelectedCity, and setting it to null
 * makes the side menu refresh. Updater events are moved to the main thread, where they drive the
 * progress box, optional alerts and HideUpdater.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using VPNShared;
using System.Linq;
using Utilizr.Logging;
using Utilizr;
using VPNShared.Models;
using Utilizr.Rest;
using Util;
using XIB;
using GUI.Mac.View;
using GUI.Mac.VIewController;
using Engine.Mac;
using Util.Mac;

namespace GUI.Mac
{
	[Register ("MainWindowController")]
	public class MainWindowController : NSWindowController
    {
        private static MainWindowController _instance;
        /// <summary>
        /// Backing field for ShowingQuickConnect; the setter compares the new value against it to
        /// detect a change.
        /// </summary>
        private bool _showingQuickConnect;
        private VPNCity _selectedCity;

        [Outlet]
        NSView contentView { get; set; }

        [Outlet]
        UI.AppLightBox lightBox { get; set; }

        [Outlet]
        NSView sideView { get; set; }

        [Outlet]
        NSView toolbarView { get; set; }

        [Outlet]
        NSView updateBox { get; set; }

        [Outlet]
        UI.TouchBlockView updateOverlay { get; set; }

        [Outlet]
        View.ProgressBarView updateProgressBar { get; set; }

        [Outlet]
        NSTextField updateSubtitle { get; set; }

        [Outlet]
        NSTextField updateTitle { get; set; }

        #region Constructors

        // Called when created from unmanaged code
        public MainWindowController (IntPtr handle) : base (handle)
        {
            
        }
        
        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public MainWindowController (NSCoder coder) : base (coder)
        {
            
        }
        
        // Call to load from the XIB/NIB file
        public MainWindowController () : base ("MainWindow")
        {
            _instance = this;
        }

        #endregion

        /// <summary>
        /// Returns the controller built by the parameterless constructor, which is the only place
        /// _instance is assigned; it stays null until that constructor runs, and a later instance
        /// replaces an earlier one.
        /// </summary>
        public static MainWindowController Instance
        {
            get
            {
                return _instance;
            }
        }

        SideMenuViewController SideMenu { get; set; }

        //strongly typed window accessor
        public new MainWindow Window
        {
            get
            {
                return (MainWindow)base.Window;
            }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            Window.Title = Utilizr.Loadable<Config>.Instance.BrandName;
            // On Yosemite or later the content runs under a transparent, hidden title bar, and the
            // window can be dragged by its background; earlier systems keep the standard title
            // bar.
            if (VersionHelper.IsYosemiteOrHigher())
            {
                Window.TitlebarAppearsTransparent = true;
                // The mask leaves out Resizable, so the window keeps its nib size; hiding the zoom
                // button below matches that.
                Window.StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.FullSizeContentView;
                Window.TitleVisibility = NSWindowTitleVisibility.Hidden;
                Window.MovableByWindowBackground = true;
            }

            (Window.StandardWindowButton(NSWindowButton.ZoomButton)).Hidden = true;

            // Keeps the native window alive after the user closes it, so this controller can show
            // it again.
            Window.ReleasedWhenClosed = false;

            //toolbar
            var toolbarController = new ToolbarViewController();
            toolbarController.View.Frame = toolbarView.Bounds;
            toolbarView.AddSubview(toolbarController.View);

            //updater overlay
            updateOverlay.Layer.BackgroundColor = NSColor.FromDeviceWhite(0, 0.5f).CGColor;
            updateOverlay.Hidden = true;

            // Moving the overlay to the side view's parent and adding it last makes it a sibling
            // above the side and content views; ShowUpdater repeats this so the overlay also
            // covers views added later.
            updateOverlay.RemoveFromSuperview();
            sideView.Superview.AddSubview(updateOverlay);

            //updater box
            updateBox.WantsLayer = true;
            updateBox.Layer.BackgroundColor = NSColor.White.CGColor;
            updateBox.Layer.CornerRadius = 6;
            updateBox.Hidden = true;

            var sideController = new SideMenuViewController();
            // A pick in the side menu opens the city page without connecting, while quick-connect
            // picks pass connect = true.
            sideController.CitySelected += (sender, e) =>  { ShowCity(e); };
            sideController.View.Frame = sideView.Bounds;
            sideView.AddSubview(sideController.View);
            // PrepareLayout runs only after the view is in the hierarchy and sized to its
            // placeholder.
            sideController.PrepareLayout();
            // Stored before ShowQuickConnect runs, so the SelectedCity = null in that call can
            // reach the side menu.
            SideMenu = sideController;
            sideView.Layer.BackgroundColor = NSColor.Clear.FromHex(Loadable<Config>.Instance.SideMenuBackground).CGColor;

            contentView.Layer.BackgroundColor = NSColor.White.CGColor;;


            ShowQuickConnect();



            //Listen for updates
            VPNApp.AppState.UpdateManager.UpdateStatusChanged += (object sender, UpdateStatusEventArgs e) =>
            {
                // Every updater handler switches to the main thread before it touches views or
                // shows alerts.
                InvokeOnMainThread(() =>
                {
                    updateSubtitle.StringValue = e.Status;
                    updateProgressBar.Progress = (float)e.Progress;
                });
            };

            VPNApp.AppState.UpdateManager.UpdatedSuccessfully += (object sender, bool e) =>
            {
                InvokeOnMainThread(() =>
                {
                    var alert = new NSAlert();
                    alert.MessageText = GetText.L._("{0} was updated successfully", Loadable<Config>.Instance.BrandName);
                    alert.AddButton(GetText.L._("OK"));
                    // RunModal blocks until OK is pressed, so the update box stays visible behind
                    // the alert and is hidden afterwards.
                    alert.RunModal();

                    HideUpdater();
                });
            };

            VPNApp.AppState.UpdateManager.UpdateFailed += (object sender, Exception e, bool userAction) =>
            {
                InvokeOnMainThread(() =>
                {
                    // An alert appears only for checks the user started; in either case the
                    // updater is hidden.
                    if (userAction)
                    {
                        var alert = new NSAlert();
                        alert.MessageText = GetText.L._("Update failed. Please try again later.");
                        alert.AddButton(GetText.L._("OK"));
                        alert.RunModal();
                    }

                    HideUpdater();
                });
            };

            VPNApp.AppState.UpdateManager.NoUpdateRequired += (object sender, bool userAction) =>
            {
                InvokeOnMainThread(() =>
                {
                    if (userAction)
                    {
                        var alert = new NSAlert();
                        alert.MessageText = GetText.L._("{0} is up to date", Loadable<Config>.Instance.BrandName);
                        alert.AddButton(GetText.L._("OK"));
                        alert.RunModal();
                    }

                    HideUpdater();
                });
            };


            Window.DidMiniaturize += (sender, e) =>
            {
				// The real-time connection is stopped when the window is minimised and, below,
				// when it closes; DidBecomeKey starts it again.
				VPNApp.AppState.RTMClient.StopConnection();
            };

            Window.WillClose += (sender, e) =>
            {
				VPNApp.AppState.RTMClient.StopConnection();
            };

            Window.DidBecomeKey += (sender, e) =>
            {
                //if we weren't able to connect to RTM, poll the account and try again
				if (!VPNApp.AppState.RTMClient.IsConnected)
                {
					// If the real-time client is not connected when the window gains focus, the
					// account is fetched, and the callback then calls StartConnectionIfValid
					// whatever the request's result, since r is not inspected.
					VPNApp.AppState.APIClient.BeginExecuteRequest(new GetAccountRequest(), r =>
                    {
						VPNApp.AppState.RTMClient.StartConnectionIfValid();
                    });
                }
            };

			VPNApp.AppState.VPNController.Connected += (sender, server, error) =>
            {
                // Each Connected event for a trial account shows the speed warning on the main
                // thread.
                if (Loadable<Account>.Instance.IsTrial)
                {
                    InvokeOnMainThread(ShowSpeedWarningFreeUsers);
                }
            };
        }

        /// <summary>
        /// Shows the auto updater.
        /// </summary>
        public void ShowUpdater()
        {
            updateTitle.StringValue = GetText.L._("Checking for updates...");
            updateSubtitle.StringValue = String.Empty;

            // The overlay is added again first and the box second, so the box ends up above the
            // overlay and both sit above every other sibling.
            updateOverlay.RemoveFromSuperview();
            sideView.Superview.AddSubview(updateOverlay);

            updateBox.RemoveFromSuperview();
            sideView.Superview.AddSubview(updateBox);

            updateOverlay.Hidden = false;
            updateBox.Hidden = false;
        }

        public void HideUpdater()
        {
            // Only hides the two views; they stay in the hierarchy for the next ShowUpdater.
            updateOverlay.Hidden = true;
            updateBox.Hidden = true;
        }


        public void ShowWelcomeTips()
        {
            var welcomeController = new WelcomeTipsController();
            // The handler is declared before it is assigned so the lambda can remove itself after
            // the first close.
            EventHandler handleClose = null;
            handleClose = (s, e) => 
            {
                lightBox.CloseCurrentContent();
                welcomeController.Close -= handleClose;
            };
            welcomeController.Close += handleClose;
            lightBox.SetContent(welcomeController.View);

            // The flag is cleared as soon as the tips are shown, not when they are closed;
            // exceptions thrown by the SaveAsync call are logged instead of propagating.
            Loadable<Settings>.Instance.ShowWelcomeTips = false;
            try
            {
                Loadable<Settings>.Instance.SaveAsync();
            }
            catch(Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Called when the VPN connects if it's a trial user.
        /// </summary>
        public void ShowSpeedWarningFreeUsers()
        {
            var speedController = new SpeedWarningFreeUserController();
            EventHandler handleClose = null;
            handleClose = (s, e) => 
            {
                lightBox.CloseCurrentContent();
                speedController.Close -= handleClose;
            };
            speedController.Close += handleClose;
            lightBox.SetContent(speedController.View);

            try
            {
                Loadable<Settings>.Instance.SaveAsync();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        public event EventHandler QuickConnectDidShow;
        public event EventHandler QuickConnectDidHide;

        public bool ShowingQuickConnect
        {
            get
            {
                return _showingQuickConnect;
            }
            set
            {
                // Events fire only on a change: false to true raises QuickConnectDidShow, true to
                // false raises QuickConnectDidHide, and setting the same value again raises
                // nothing.
                var hadValue = _showingQuickConnect;
                _showingQuickConnect = value;

                if (_showingQuickConnect && !hadValue)
                {
                    if (QuickConnectDidShow != null)
                        QuickConnectDidShow(this, null);
                }
                else if (!_showingQuickConnect && hadValue)
                {
                    if (QuickConnectDidHide != null)
                        QuickConnectDidHide(this, null);
                }
            }
        }

        public void ShowSettings()
        {
            // Clearing the selection makes the side menu refresh.
            SelectedCity = null;
            var settings = new View.SettingsViewController();
            ReplaceContentView(settings);
            settings.PrepareLayout();

            ShowingQuickConnect = false;
        }

        public void ShowCity(VPNCity city, bool connect = false)
        {
            SelectedCity = city;
            // The same ServerConnectViewController is reused for every city; SetCity runs before
            // ReplaceContentView so that its PrepareLayout sees the new city.
            ServerConnectViewController.Instance.SetCity(city, connect);
            ReplaceContentView(ServerConnectViewController.Instance);

            ShowingQuickConnect = false;
        }

        public void ShowQuickConnect()
        {
            SelectedCity = null;
            // A new quick-connect page is built on each call; picks from it go to ShowCity with
            // connect = true.
            var quickConnect = new VIewController.QuickConnectViewController();
            quickConnect.CitySelected += (sender, e) =>  { ShowCity(e, true); };
            ReplaceContentView(quickConnect);

            ShowingQuickConnect = true;
        }

        public VPNCity SelectedCity
        {
            get
            {
                return _selectedCity;
            }
            set
            {
                _selectedCity = value;
                // Only a null selection refreshes the side menu; the refresh is skipped until
                // SideMenu is assigned in AwakeFromNib.
                if (_selectedCity == null && SideMenu != null)
                {
                    SideMenu.RefreshAllMainThread();
                }
            }
        }

        private void ReplaceContentView(IViewControllerDisplayer view)
        {
            // Sizes the new page to the content area and removes every existing subview so that
            // one page is shown at a time, then calls PrepareLayout once the page is in the
            // hierarchy.
            view.View.Frame = contentView.Bounds;
            foreach (var sub in contentView.Subviews)
                sub.RemoveFromSuperview();

            contentView.AddSubview(view.View);
            view.PrepareLayout();
        }

        void ReleaseDesignerOutlets()
        {
            // Disposes each connected outlet and clears its reference.
            if (contentView != null)
            {
                contentView.Dispose();
                contentView = null;
            }

            if (lightBox != null)
            {
                lightBox.Dispose();
                lightBox = null;
            }

            if (sideView != null)
            {
                sideView.Dispose();
                sideView = null;
            }

            if (toolbarView != null)
            {
                toolbarView.Dispose();
                toolbarView = null;
            }

            if (updateBox != null)
            {
                updateBox.Dispose();
                updateBox = null;
            }

            if (updateOverlay != null)
            {
                updateOverlay.Dispose();
                updateOverlay = null;
            }

            if (updateProgressBar != null)
            {
                updateProgressBar.Dispose();
                updateProgressBar = null;
            }

            if (updateSubtitle != null)
            {
                updateSubtitle.Dispose();
                updateSubtitle = null;
            }

            if (updateTitle != null)
            {
                updateTitle.Dispose();
                updateTitle = null;
            }
        }
	}
}
