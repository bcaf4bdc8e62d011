/*
 * Payload classes for push messages; MessageFactory fills one from a message's data object, and
 * RTMClient routes it by its exact type. The two refresh messages carry no fields.
 */
namespace VPNShared
{
    /// <summary>
    /// Push message indicating the account details should be refreshed
    /// </summary>
    public class RefreshAccountMessage
    {
    }

    /// <summary>
    /// Push message indicating the server list should be refreshed
    /// </summary>
    public class RefreshServerList
    {
    }

    /// <summary>
    /// Push message indicating a city was added to the favourites
    /// </summary>
    public class FavouriteAdded
    {
        /// <summary>
        /// Json.NET fills this from a data property of the same name, ignoring case; it stays null
        /// when absent.
        /// </summary>
        public string CityName { get; set; }
    }

    /// <summary>
    /// Push message indicating a city was removed from the favourites
    /// </summary>
    public class FavouriteRemoved
    {
        /// <summary>
        /// Filled the same way as FavouriteAdded.CityName; null when the data object has no such
        /// property.
        /// </summary>
        public string CityName { get; set; }
    }
}
