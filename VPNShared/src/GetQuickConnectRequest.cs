/*
 * GET to quickconnect with no parameters; the payload is a list of VPNServer entries.
 */
using Utilizr.Rest;
using Utilizr.Rest.Security;

namespace VPNShared
{
    public class GetQuickConnectRequest : AbstractRequest<BaseResponse <GetQuickConnectResponse>>
    {
        public GetQuickConnectRequest()
        {
        }

        public override string Endpoint
        {
            get
            {
                return "quickconnect";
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
