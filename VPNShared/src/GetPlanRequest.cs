/*
 * GET to plan with no parameters, answered by a GetPlanResponse inside the standard envelope.
 */
using Utilizr.Rest;
using Utilizr.Rest.Security;

namespace VPNShared
{
    public class GetPlanRequest : AbstractRequest<BaseResponse <GetPlanResponse>>
    {
        public GetPlanRequest()
        {
        }

        public override string Endpoint
        {
            get
            {
                return "plan";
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
