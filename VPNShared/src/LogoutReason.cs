/*
 * Why a logout happened; an unset value reads as UserAction (0).
 */
namespace VPNShared
{
    /// <summary>
    /// Reasons why a user may be logged out of the application.
    /// </summary>
    public enum LogoutReason
    {
        UserAction = 0,
        APIError = 1
    }
}
