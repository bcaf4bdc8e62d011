/*
 * GET to version with no parameters; UpdateManager sends it and picks one release stream from the
 * answer.
 */
using Utilizr.Rest;
using Utilizr.Rest.Security;

namespace VPNShared
{
    public class GetVersionRequest : AbstractRequest<BaseResponse <GetVersionResponse>>
    {
        public GetVersionRequest()
        {
        }

        public override string Endpoint
        {
            get
            {
                return "version";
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
