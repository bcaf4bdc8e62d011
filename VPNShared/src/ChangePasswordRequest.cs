/*
 * POST to account carrying a new password, answered by a ChangePasswordResponse inside the usual
 * envelope.
 */
using Utilizr.Rest;
using Utilizr.Rest.Security;

namespace VPNShared
{
    public class ChangePasswordRequest : AbstractRequest<BaseResponse <ChangePasswordResponse>>
    {
        public ChangePasswordRequest()
        {
        }

        public string password { get; set; }

        public override string Endpoint
        {
            get
            {
                return "account";
            }
        }

        /// <summary>
        /// CreateAccountRequest reaches the same account path with PUT, so the method alone tells
        /// the two apart.
        /// </summary>
        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.POST;
            }
        }
    }
}
