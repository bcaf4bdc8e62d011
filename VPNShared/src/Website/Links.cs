/*
 * Builds the brand's web addresses from Config.Instance.BrandUrl and opens them in the default
 * browser, adding a single sign-on token to the query string when a valid one is stored. The enum
 * overload maps a VPN_URL to one of these addresses and forwards to the string overload. That
 * overload reads the token, expiry and query prefix from Secure.Instance and starts a new
 * AutoLoginRequest when the token is missing or expired.
 */
using System;
using System.Diagnostics;
using VPNShared;
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Logging;
using Utilizr.Network.Dtos;

namespace VPNShared.Website
{
    public class Links
    {
        private AppState _appState;

        public Links(AppState appState)
        {
            this._appState = appState;
        }

        public string HomeUrl
        {
            get
            {
                return string.Format("https://{0}", Config.Instance.BrandUrl);
            }
        }

        public string AccountUrl
        {
            get
            {
                return string.Format("https://my.{0}", Config.Instance.BrandUrl);
            }
        }

        public string ForgotPassword
        {
            get
            {
                return string.Format("https://login.{0}/forgotten-password", Config.Instance.BrandUrl);
            }
        }

        public string Signup
        {
            get
            {
                return string.Format("https://signup.{0}", Config.Instance.BrandUrl);
            }
        }

        public string Help
        {
            get
            {
                return string.Format("https://support.{0}", Config.Instance.BrandUrl);
            }
        }

        public string Upgrade
        {
            get
            {
                return string.Format("https://secure.{0}", Config.Instance.BrandUrl);
            }
        }

        public void LoginToWebsite(VPN_URL url)
        {
            string webUrl = this.HomeUrl;
            // Values not listed keep the home address.
            switch (url)
            {
                case VPN_URL.ACCOUNT:
                    webUrl = this.AccountUrl;
                    break;
                case VPN_URL.FORGOT_PASSWORD:
                    webUrl = this.ForgotPassword;
                    break;
                case VPN_URL.UPGRADE:
                    webUrl = this.Upgrade;
                    // The upgrade page also starts a VPN disconnect without waiting for it.
                    this._appState.VPNController.DisconnectAsync();
                    break;
                case VPN_URL.HELP:
                    webUrl = this.Help;
                    break;
                case VPN_URL.SIGNUP:
                    webUrl = this.Signup;
                    break;
            }
            this.LoginToWebsite(webUrl);
        }

        public void LoginToWebsite(string url)
        {
            string loginUrl = url;
            string ssoToken = Secure.Instance.SSOToken().ToUnsecureString();
            DateTime ssoExpiry = Secure.Instance.SSOExpiryTimestamp.ToDateTime(DateTimeKind.Utc);
            string queryParam = Secure.Instance.SSOQueryParam;
            // An empty stored prefix falls back to ?loginToken=, so the token is appended as that
            // query parameter.
            queryParam = string.IsNullOrEmpty(queryParam) ? "?loginToken=" : queryParam;

            //logging in the user, only if token is not null and not expired
            //otherwise we request a new token
            if (ssoToken != null && ssoToken.Length > 0 && ssoExpiry > DateTime.UtcNow)
            {
                // Escaping keeps characters such as + and & in the token from breaking the query
                // string.
                ssoToken = Uri.EscapeDataString(ssoToken);
                loginUrl = string.Format("{0}{1}{2}", url, queryParam, ssoToken);
            }

            try
            {
                // UseShellExecute opens the address with the system's default handler; a failure
                // is only logged.
                Process.Start(new ProcessStartInfo(loginUrl) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                Log.Exception("WEBSITE", e);
            }

            // A new token is requested after the page opens, so this launch still uses the bare
            // URL; an expiry exactly equal to now neither adds the token nor requests a new one.
            if (string.IsNullOrEmpty(ssoToken) || ssoExpiry < DateTime.UtcNow)
            { 
                this._appState.APIClient.BeginExecuteRequest<BaseResponse<AutoLoginResponse>>(new AutoLoginRequest());
            }
        }
    }
}
