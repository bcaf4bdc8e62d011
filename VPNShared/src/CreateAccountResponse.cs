/*
 * Payload of account creation: result, username and the auth token for the client.
 */
namespace VPNShared
{
    public class CreateAccountResponse
    {
        public CreateAccountResponse()
        {
        }

        public string result { get; set; }

        public string username { get; set; }

        public string authToken { get; set; }
    }
}
