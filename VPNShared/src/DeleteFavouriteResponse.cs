/*
 * Payload of a favourite deletion, carrying only a result string.
 */
namespace VPNShared
{
    public class DeleteFavouriteResponse
    {
        public DeleteFavouriteResponse()
        {
        }

        public string result { get; set; }
    }
}
