/*
 * Status part of the envelope; SafeCount turns a missing count into 0.
 */
namespace VPNShared
{
    public class Meta
    {
        public Meta()
        {
        }

        public int statusCode {get; set;}

        public string statusMessage { get; set; }

        public long? count { get; set; }

        public long SafeCount { get { return count ?? 0; } }
    }
}
