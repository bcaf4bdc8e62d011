/*
 * GET to server with no parameters, answered by a list of VPNServer entries.
 */
using Utilizr.Rest;
using Utilizr.Rest.Security;

namespace VPNShared
{
    public class GetServerRequest : AbstractRequest<BaseResponse <GetServerResponse>>
    {
        public GetServerRequest()
        {
        }

        public override string Endpoint
        {
            get
            {
                return "server";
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
