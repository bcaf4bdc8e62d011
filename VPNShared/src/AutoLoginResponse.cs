/*
 * Payload of the sso call: a token, its ttl and a query string.
 */
namespace VPNShared
{
    public class AutoLoginResponse
    {
        public AutoLoginResponse()
        {
        }

        public string token { get; set; }

        public int ttl { get; set; }

        public string urlQuery { get; set; }
    }
}
