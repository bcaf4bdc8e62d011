/*
 * Carries the reason for an automatic logout. The two factory methods are the only way to set
 * Reason and Message from outside, because both setters are private. The public constructor leaves
 * Reason at UserAction, the zero value, and Message null.
 */
using System;

namespace VPNShared
{
    /// <summary>
    /// Represents the arguments for the automatic logout behaviour on the application.
    /// </summary>
    public class LogoutEventArgs : EventArgs
    {
        /// <summary>
        /// Construct a user action reason for the automatic logout behaviour.
        /// </summary>
        public LogoutEventArgs()
        {
        }

        /// <summary>
        /// Construct a new object to indicate the user performed an action that caused a logout.
        /// </summary>
        /// <returns></returns>
        public static LogoutEventArgs UserAction()
        {
            // Message stays null for user-initiated logouts; only APIError supplies one.
            return new LogoutEventArgs {Reason = LogoutReason.UserAction};
        }

        /// <summary>
        /// Construct a new object to indicate an api error caused a logout.
        /// </summary>
        /// <param name="message">Human readable error message to indicate what went wrong</param>
        /// <returns></returns>
        public static LogoutEventArgs APIError(string message)
        {
            // The message is stored as given, including null, so handlers should not assume text
            // is present.
            return new LogoutEventArgs { Reason = LogoutReason.APIError, Message = message};
        }

        /// <summary>
        /// The reason for logging out the user.
        /// </summary>
        public LogoutReason Reason { get; private set; }
        
        /// <summary>
        /// A human readable message to indicate the reason for the logout.
        /// </summary>
        public string Message { get; private set; }
    }
}
