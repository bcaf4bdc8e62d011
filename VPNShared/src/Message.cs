/*
 * One API message: its text and a type string.
 */
namespace VPNShared
{
    public class Message
    {
        public Message()
        {
        }

        public string text { get; set; }

        public string type { get; set; }
    }
}
