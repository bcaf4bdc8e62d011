/*
 * GET to config with no parameters, answered by a payload holding a secret and a cert string.
 */
using Utilizr.Rest;
using Utilizr.Rest.Security;

namespace VPNShared
{
    public class GetSecretRequest : AbstractRequest<BaseResponse <GetSecretResponse>>
    {
        public GetSecretRequest()
        {
        }
   
        public override string Endpoint
        {
            get
            {
                return "config";
            }
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.GET;
            }
        }
    }
}
