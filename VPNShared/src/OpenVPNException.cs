/*
 * Exception for OpenVPN connection handling errors, carrying only a message so callers can catch
 * these apart.
 */
using System;

namespace VPNShared
{
    /// <summary>
    /// Error raised by the OpenVPN connection handling
    /// </summary>
    public class OpenVPNException : Exception
    {
        public OpenVPNException(string message) : base(message)
        {
        }
    }
}
