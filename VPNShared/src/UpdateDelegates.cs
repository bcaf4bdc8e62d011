using System;

namespace VPNShared
{
    /// <summary>
    /// Signature for update notifications
    /// </summary>
    /// <param name="sender">Object raising the notification</param>
    /// <param name="isUserAction">Whether the update was triggered by the user</param>
    public delegate void UpdateEventHandler(object sender, bool isUserAction);

    /// <summary>
    /// Signature for failed update notifications
    /// </summary>
    /// <param name="sender">Object raising the notification</param>
    /// <param name="ex">The error which caused the update to fail</param>
    /// <param name="isUserAction">Whether the update was triggered by the user</param>
    public delegate void UpdateFailedHandler(object sender, Exception ex, bool isUserAction);

    /// <summary>
    /// Signature for notifications that a new version must be installed
    /// </summary>
    /// <param name="sender">Object raising the notification</param>
    /// <param name="newVersion">The version available</param>
    /// <param name="isUserAction">Whether the check was triggered by the user</param>
    public delegate void UpdateRequired(object sender, VersionItem newVersion, bool isUserAction);
}
