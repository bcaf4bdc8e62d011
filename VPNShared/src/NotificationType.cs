/*
 * Categories for user notifications, explicitly numbered; the default value is Connection.
 */
namespace VPNShared
{
    /// <summary>
    /// Categories of notifications shown to the user
    /// </summary>
    public enum NotificationType
    {
        Connection = 0,
        Marketing = 1,
        SecurityTip = 2,
        AdHoc = 3
    }
}
