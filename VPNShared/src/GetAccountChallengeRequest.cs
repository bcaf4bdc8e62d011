/*
 * GET to account/challenge with no parameters, answered by an envelope whose payload holds one
 * challengeToken string.
 */
using Utilizr.Rest;
using Utilizr.Rest.Security;

namespace VPNShared
{
    public class GetAccountChallengeRequest : AbstractRequest<BaseResponse <GetAccountChallengeResponse>>
    {
        public GetAccountChallengeRequest()
        {
        }

        public override string Endpoint
        {
            get
            {
                return "account/challenge";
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
