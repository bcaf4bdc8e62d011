using System;

namespace VPNShared.Configuration
{
    /// <summary>
    /// Passes messages for the user to whatever presents them on the platform, through ShowNotification.
    /// Raised on the caller's thread, often a background one.
    /// </summary>
    public class NotificationManager
    {
        public NotificationManager(AppState appState)
        {
        }

        public event Action<string, IconHint> ShowNotification;

        public void ShowAdHocNotification(string message, IconHint hint)
        {
            ShowNotification?.Invoke(message, hint);
        }
    }
}
