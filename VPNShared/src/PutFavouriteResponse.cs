/*
 * Payload of a favourite addition, carrying only a result string.
 */
namespace VPNShared
{
    public class PutFavouriteResponse
    {
        public PutFavouriteResponse()
        {
        }

        public string result { get; set; }
    }
}
