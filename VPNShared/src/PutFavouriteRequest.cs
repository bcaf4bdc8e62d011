/*
 * PUT to favourite adding one city by name; unlike DeleteFavouriteRequest, name has no JsonIgnore
 * and is not in the path.
 */
using Utilizr.Rest;
using Utilizr.Rest.Security;

namespace VPNShared
{
    public class PutFavouriteRequest : AbstractRequest<BaseResponse <PutFavouriteResponse>>
    {
        public PutFavouriteRequest()
        {
        }

        public string name { get; set; }

        public override string Endpoint
        {
            get
            {
                return "favourite";
            }
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.PUT;
            }
        }
    }
}
