/*
 * Turns a raw JSON push message into one of four payload objects, chosen by its messageType field
 * and filled from its data object. RTMClient calls it for every channel message and drops a null
 * result.
 */
using Newtonsoft.Json.Linq;
using Utilizr.Logable;
using Utilizr.Logging;

namespace VPNShared
{
    /// <summary>
    /// Factory for constructing strongly typed messages from the raw API json.
    /// </summary>
    /// <example>
    ///     var obj = MessageFactory.DeserialiseMessage(jsonFromApi);
    ///     if(obj is RefreshAccount)
    ///     {
    ///         // Do something
    ///     }
    /// </example>
    public static class MessageFactory
    {
        /// <summary>
        /// Construct a new message from the raw json object. Unknown results in a null value.
        /// </summary>
        /// <param name="json">The serialised json array to be worked on. Informations should come from the API</param>
        /// <returns></returns>
        public static object DeserialiseMessage(string json)
        {
            // JObject.Parse throws on text that is not a JSON object; the exception goes to the
            // caller, and RTMClient logs it.
            var jobj = JObject.Parse(json);
            var msgType = jobj["messageType"].Value<string>();
            "PUSH".Info("Message received: {0}", jobj);

            // Matching is exact and case-sensitive: messageType favouriteAdded with data cityName
            // Paris gives a FavouriteAdded whose CityName is Paris.
            switch(msgType)
            {
                case "refreshAccount":
                    return jobj.GetValue("data").ToObject<RefreshAccountMessage>();
                case "refreshServers":
                    return jobj.GetValue("data").ToObject<RefreshServerList>();
                case "favouriteAdded":
                    return jobj.GetValue("data").ToObject<FavouriteAdded>();
                case "favouriteRemoved":
                    return jobj.GetValue("data").ToObject<FavouriteRemoved>();
            }
                
            "PUSH".Info("Unable to decode message: {0}", jobj);
               
            // Any other type, including a differently cased name, is logged and gives null rather
            // than an exception.
            return null;
        }
    }
}
