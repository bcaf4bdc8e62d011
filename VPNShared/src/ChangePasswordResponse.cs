/*
 * Payload of a password change: a result string and a message.
 */
namespace VPNShared
{
    public class ChangePasswordResponse
    {
        public ChangePasswordResponse()
        {
        }

        public string result { get; set; }

        public string message { get; set; }
    }
}
