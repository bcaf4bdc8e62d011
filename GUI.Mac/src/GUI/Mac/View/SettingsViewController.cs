/*
 * Runs the settings screen: a pop-up of the VPN protocols the controller offers, a field for
 * changing the account password and a log-out button. PrepareLayout must run before the pop-up is
 * used. It fills both the menu and the protocol list whose indexes the selection handler maps back
 * to a protocol. Choosing a protocol saves it to settings at once. The password change runs
 * asynchronously, logs any failure and re-enables the button on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using Engine.Mac;
using Utilizr.Logging;
using VPNShared;
using Util;

namespace GUI.Mac.View
{
    [Register("SettingsViewController")]
    public class SettingsViewController : NSViewController, IViewControllerDisplayer
    {
        /// <summary>
        /// Kept parallel to the pop-up's items: item i shows protocol i.
        /// </summary>
        private List<ConnectionType> _protocols = new List<ConnectionType>();

        #region Constructors

        // Called when created from unmanaged code
        public SettingsViewController(IntPtr handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SettingsViewController(NSCoder coder)
            : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public SettingsViewController()
            : base("SettingsView", NSBundle.MainBundle)
        {
        }

        #endregion

        [Outlet]
        NSPopUpButton protocolPopUp { get; set; }

        [Outlet]
        NSSecureTextField passwordField { get; set; }

        [Outlet]
        NSButton changePasswordButton { get; set; }

        [Outlet]
        NSButton logOutButton { get; set; }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            protocolPopUp.Activated += (sender, e) =>
            {
                // The item index maps straight into the list that PrepareLayout filled together
                // with the menu.
                Settings.Instance.Protocol = _protocols[(int)protocolPopUp.IndexOfSelectedItem];
                Settings.SaveInstance();
            };

            changePasswordButton.Activated += (sender, e) => ChangePassword();
            logOutButton.Activated += (sender, e) => VPNApp.AppState.LogOut(true);
        }

        public void PrepareLayout()
        {
            _protocols = VPNApp.AppState.VPNController.GetAvailableProtocols().ToList();
            // Cleared first so repeated calls do not append duplicate items.
            protocolPopUp.RemoveAllItems();
            foreach (var protocol in _protocols)
                protocolPopUp.AddItem(ConnectionHelper.DisplayName(protocol));
            // A saved protocol that is not offered gives an IndexOf of -1, which selects the first
            // item instead.
            protocolPopUp.SelectItem(Math.Max(0, _protocols.IndexOf(Settings.Instance.Protocol)));
        }

        public void PrepareToRemoveLayout()
        {
        }

        private void ChangePassword()
        {
            var password = passwordField.StringValue;
            // An empty field only shows an alert; nothing is sent.
            if (string.IsNullOrEmpty(password))
            {
                var alert = new NSAlert();
                alert.MessageText = GetText.L._("Please enter a new password");
                alert.AddButton(GetText.L._("OK"));
                alert.RunModal();
                return;
            }

            // Disabled until the callback finishes, so a second change cannot start meanwhile.
            changePasswordButton.Enabled = false;
            VPNApp.AppState.ChangePasswordAsync(password, result =>
            {
                try
                {
                    // Failures are only logged; the user sees no message either way.
                    VPNApp.AppState.EndChangePasswordAsync(result);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                // Runs on success and failure alike, clearing the field and re-enabling the button
                // on the main thread.
                InvokeOnMainThread(() =>
                {
                    passwordField.StringValue = string.Empty;
                    changePasswordButton.Enabled = true;
                });
            });
        }

        void ReleaseDesignerOutlets()
        {
            if (protocolPopUp != null)
            {
                protocolPopUp.Dispose();
                protocolPopUp = null;
            }

            if (passwordField != null)
            {
                passwordField.Dispose();
                passwordField = null;
            }

            if (changePasswordButton != null)
            {
                changePasswordButton.Dispose();
                changePasswordButton = null;
            }

            if (logOutButton != null)
            {
                logOutButton.Dispose();
                logOutButton = null;
            }
        }
    }
}
