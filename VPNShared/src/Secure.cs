/*
 * Credential and token strings stored in secure.jdat. Each has a setter method and a getter
 * overload that returns the value as a SecureString, while the plain public properties are what
 * gets serialized.
 */
using System.IO;
using System.Security;
using Utilizr;
using Utilizr.Info;
using Utilizr.Rest;

namespace VPNShared
{
    /// <summary>
    /// Credentials. Each setter method stores into the field that the rest of the code reads.
    /// </summary>
    public class Secure : Loadable<Secure>
    {
        public Secure() : base()
        {
        }

        public string PasswordSecure { get; set; }
        public string EncryptedToken { get; set; }
        public string EncryptedSSOToken { get; set; }
        public string EncryptedPushToken { get; set; }
        public string SSOQueryParam { get; set; }
        /// <summary>
        /// Both timestamps are int and stay 0 until a value is stored.
        /// </summary>
        public int SSOExpiryTimestamp { get; set; }
        public int PushTokenExpiryTimestamp { get; set; }
        public string PushChannel { get; set; }

        /// <summary>
        /// The value is stored as given, with no transformation in this class.
        /// </summary>
        public void Pwd(string value) { PasswordSecure = value; }
        /// <summary>
        /// A null field reads as an empty SecureString, never null. The same pattern holds for the
        /// Token, SSOToken and PushToken getters below.
        /// </summary>
        public SecureString Pwd() { return (PasswordSecure ?? string.Empty).ToSecureString(); }

        public void Token(string value) { EncryptedToken = value; }
        public SecureString Token() { return (EncryptedToken ?? string.Empty).ToSecureString(); }

        public void SSOToken(string value) { EncryptedSSOToken = value; }
        public SecureString SSOToken() { return (EncryptedSSOToken ?? string.Empty).ToSecureString(); }

        public void PushToken(string value) { EncryptedPushToken = value; }
        public SecureString PushToken() { return (EncryptedPushToken ?? string.Empty).ToSecureString(); }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "secure.jdat");
        }
    }
}
