using System;

namespace VPNShared.SoftwareUpdate
{
    /// <summary>
    /// Interface for handling software updates in the VPN product, some special handling required for patch updates vs main software updates.
    /// </summary>
    public interface IUpdateHandler
    {
        /// <summary>
        /// Notification of the status of the update in progress.
        /// </summary>
        event EventHandler<UpdateStatusEventArgs> UpdateStatusChanged;

        /// <summary>
        /// Begins a new update request in a non-blocking fashion.
        /// </summary>
        /// <param name="newVersion">Version to begin an update to</param>
        /// <param name="callback">Method to call upon completion</param>
        /// <returns>IAsyncResult instance to identify the request when it completes</returns>
        IAsyncResult BeginUpdate(VersionItem newVersion, AsyncCallback callback);

        /// <summary>
        /// Ends the given update request
        /// </summary>
        /// <param name="result">The IAsyncResult instance which started the request</param>
        void EndUpdate(IAsyncResult result);
        
        /// <summary>
        /// Synchromous version of the update - calls <see cref="BeginUpdate"/> internally
        /// </summary>
        /// <param name="newVersion">Version to begin update to</param>
        void Update(VersionItem newVersion);
    }
}
