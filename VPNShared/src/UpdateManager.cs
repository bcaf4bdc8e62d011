/*
 * Checks the API for a newer build on a release stream, hands any newer VersionItem to an
 * IUpdateHandler and reports the outcome through events. A timer runs the check hourly while the
 * user is logged in, and callers can start it on demand. CheckForUpdatesAsync lets only one check
 * run at a time through _busy under BUSY_LOCK. The worker validates the stream, honours a local
 * override file, sends GetVersionRequest, compares versions and raises UpdatedSuccessfully,
 * NoUpdateRequired or UpdateFailed, while handler status changes are re-raised as
 * UpdateStatusChanged.
 */
using System;
using System.Threading;
using System.IO;
using System.Linq;

using Utilizr;
using Utilizr.Info;
using Utilizr.Async;
using Utilizr.Logging;
using Utilizr.Conversion;
using Utilizr.Network.Dtos;
using Utilizr.Network;
using VPNShared.SoftwareUpdate;

namespace VPNShared
{
    public class UpdateManager
    {
        private AppState _appState;
        private Timer _updatePoller;
        private IUpdateHandler _updateHandler;

        /// <summary>
        /// True from the moment a check is scheduled until its worker finishes, whether it succeeds
        /// or fails.
        /// </summary>
        private bool _busy;
        private object BUSY_LOCK = new object();


        /// <summary>
        /// The only stream names CheckForUpdates accepts; any other value is replaced by live.
        /// </summary>
        public const string RELEASE_LIVE = "live";
        public const string RELEASE_INTERNAL = "internal";
        public const string RELEASE_BETA = "beta";
        public const string RELEASE_PPI = "ppi";

        public UpdateManager(AppState appState, IUpdateHandler updateHandler)
        {
            this._appState = appState;           
            this._updateHandler = updateHandler;
            // Re-raises each status event from the handler with this manager as sender.
            _updateHandler.UpdateStatusChanged += (object sender, UpdateStatusEventArgs args) => 
            {
                OnUpdateStatusChanged(args);
            };

            // Due time and period are both 60 * 1000 * 60 = 3,600,000 ms, so the first check comes
            // an hour after construction and then every hour; ticks while logged out do nothing.
            this._updatePoller = new Timer(o =>
                {
                    if (this._appState.IsLoggedIn)
                        this.CheckForUpdatesAsync(Settings.Instance.ReleaseStream);
                }, null, 60 * 1000 * 60, 60 * 1000 * 60);
        }

        public event UpdateEventHandler RestartRequired;
        public event UpdateEventHandler NoUpdateRequired;
        public event UpdateFailedHandler UpdateFailed;
        public event UpdateEventHandler UpdatedSuccessfully;
        public event EventHandler<UpdateStatusEventArgs> UpdateStatusChanged;
        public event UpdateEventHandler UpdatesFound;

        public IUpdateHandler UpdateHandler { get { return this._updateHandler; } }

        public bool IsBusy
        {
            get { return this._busy; }
        }

        public IAsyncResult CheckForUpdatesAsync(string releaseStream, bool isUserAction = false, AsyncCallback callback = null)
        {
            lock (this.BUSY_LOCK)
            {
                // A call while a check runs returns null instead of queuing, so that caller gets
                // no IAsyncResult to wait on.
                if (this._busy)
                {
                    Log.Info("UPDATE", "Updater is busy, not performing update");
                    return null;
                }

                Log.Info("UPDATE", "Checking for software updates");

                var request = new GetVersionRequest();
                // Set inside the lock before the worker starts, so a concurrent caller sees the
                // flag.
                this._busy = true;

                return AsyncHelper.BeginExecute(() =>
                {
                    try
                    {
                        this.CheckForUpdates(releaseStream, isUserAction);
                    }
                    catch (Exception e)
                    {
                        Log.Exception("UPDATE", e);
                        OnUpdateFailed(e, isUserAction);
                        // After logging and raising UpdateFailed, the exception is rethrown into
                        // AsyncHelper rather than swallowed.
                        throw;
                    }
                    finally
                    {
                        // Clears the flag on every path, so a failed check does not block later
                        // ones.
                        this._busy = false;
                    }
                }, callback);
            }
        }

        public void EndCheckForUpdates(IAsyncResult result)
        {
            AsyncHelper.EndExecute(result);
        }


        private void CheckForUpdates(string releaseStream, bool isUserAction)
        {
            // The match is case-sensitive: "Beta" is logged as invalid and replaced by live.
            if (!new[] { RELEASE_LIVE, RELEASE_BETA, RELEASE_INTERNAL, RELEASE_PPI }.Contains(releaseStream))
            {
                Log.Info("UPDATE", "Invalid release string {0}, using {1} instead", releaseStream, RELEASE_LIVE);
                releaseStream = RELEASE_LIVE;
            }

            var overrideUrlPath = Path.Combine(AppInfo.DataDirectory, "update.override.txt");
            // When update.override.txt exists, its whole text becomes the download URL with
            // version 999.999.999, skipping the API call and the version comparison, and the check
            // reports success.
            if (File.Exists(overrideUrlPath))
            {
                var overrideUrl = File.ReadAllText(overrideUrlPath);
                this.UpdateHandler.Update(new VersionItem { url = overrideUrl, version = "999.999.999"});
                OnUpdatedSuccessfully(isUserAction);

                return;
            }

            var request = new GetVersionRequest();
            // Runs synchronously on the worker thread; any API failure propagates to the catch in
            // CheckForUpdatesAsync.
            var response = this._appState.APIClient.ExecuteRequest<BaseResponse<GetVersionResponse>>(request);
            
            var versionItem = response.Result.GetItemByReleaseStream(releaseStream);
            Log.Info(
                "UPDATE",
                @"current version={0}, latest version={1}",
                this._appState.ApplicationVersion,
                versionItem.version
            );

            // Only a strictly greater version starts an update; an equal or older remote version
            // raises NoUpdateRequired.
            if (versionItem.version.ToVersion() > this._appState.ApplicationVersion)
            {
                Log.Info("UPDATE", "New version available");
                this.UpdateHandler.Update(versionItem);
                // Raised once UpdateHandler.Update returns without throwing.
                OnUpdatedSuccessfully(isUserAction);
            }
            else 
            {
                Log.Info("UPDATE", "Already up to date");              
                OnNoUpdateRequired(isUserAction);
            }
        }

        public void RequestApplicationRestart(bool issUserAction = false)
        {
            OnRestartRequired(issUserAction);
        }

        protected virtual void OnRestartRequired(bool isUserAction)
        {
            // Each On method returns early when nobody is subscribed, so the event is never
            // invoked as null.
            if (this.RestartRequired == null)
                return;

            this.RestartRequired(this, isUserAction);
        }

        protected virtual void OnNoUpdateRequired(bool isUserAction)
        {
            if (this.NoUpdateRequired == null)
                return;

            this.NoUpdateRequired(this, isUserAction);
        }

        protected virtual void OnUpdateFailed(Exception ex, bool isUserAction)
        {
            if (this.UpdateFailed == null)
                return;

            this.UpdateFailed(this, ex, isUserAction);
        }

        protected virtual void OnUpdatedSuccessfully(bool isUserAction)
        {
            if (this.UpdatedSuccessfully == null)
                return;

            this.UpdatedSuccessfully(this, isUserAction);
        }

        protected virtual void OnUpdateStatusChanged(UpdateStatusEventArgs statusArgs)
        {
            if (this.UpdateStatusChanged == null)
                return;

            this.UpdateStatusChanged(this, statusArgs);
        }

        protected virtual void OnUpdatesFound(bool isUserAction)
        {
            if (this.UpdatesFound == null)
                return;

            this.UpdatesFound(this, isUserAction);
        }
    }

    /// <summary>
    /// Carries a status text and a progress value from the update handler to UpdateStatusChanged
    /// listeners.
    /// </summary>
    public class UpdateStatusEventArgs : EventArgs
    {
        public UpdateStatusEventArgs()
            : base()
        {
        }

        public string Status { get; set; }

        public double Progress { get; set; }
    }
}
