/*
 * DELETE of one favourite, with the city name placed in the URL path instead of the body.
 */
using System;
using Utilizr.Rest;
using Newtonsoft.Json;

namespace VPNShared
{
    public class DeleteFavouriteRequest : AbstractRequest<BaseResponse <DeleteFavouriteResponse>>
    {
        public DeleteFavouriteRequest()
        {
        }

        /// <summary>
        /// JsonIgnore keeps name out of serialization, so it travels only in the path.
        /// </summary>
        [JsonIgnore]
        public string name { get; set; }

        public override string Endpoint
        {
            get
            {
                // EscapeUriString turns "New York" into favourite/New%20York; name must be set
                // before Endpoint is read, since a null name throws.
                return string.Format("favourite/{0}", Uri.EscapeUriString(name));
            }
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.DELETE;
            }
        }
    }
}
