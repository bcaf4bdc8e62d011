/*
 * Describes a GET request to account/sso whose payload is an AutoLoginResponse, and masks the
 * returned token before the response is logged.
 */
using Utilizr.Rest;
using Utilizr.Rest.Security;

namespace VPNShared
{
    public class AutoLoginRequest : AbstractRequest<BaseResponse<AutoLoginResponse>>
    {
        public AutoLoginRequest()
        {
        }

        public override string Endpoint
        {
            get
            {
                return "account/sso";
            }
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.GET;
            }
        }

        /// <summary>
        /// Overwrites the token on the given response in place and returns that same object for
        /// logging.
        /// </summary>
        protected override BaseResponse<AutoLoginResponse> GetObjectForResponseLogging (BaseResponse<AutoLoginResponse> response)
        {
            response.Result.token = "####";
            return response;
        }

    }
}
