/*
 * PUT to account that registers a user from name, email, password, challenge token and language.
 * After the call, PostProcessing writes the returned username, auth token and account email onto
 * the APIClient that sent it.
 */
using Utilizr.Rest;
using Utilizr.Rest.Security;

namespace VPNShared
{
    public class CreateAccountRequest : AbstractRequest<BaseResponse <CreateAccountResponse>>
    {
        public CreateAccountRequest()
        {
        }

        public string name { get; set; }

        public string email { get; set; }

        public string password { get; set; }

        public string challengeToken { get; set; }

        public string language { get; set; }

        public override string Endpoint
        {
            get
            {
                return "account";
            }
        }

        public override RequestMethod Method
        {
            get
            {
                return RequestMethod.PUT;
            }
        }

        /// <summary>
        /// The cast means any other client type throws InvalidCastException here, and the email
        /// comes from data.account rather than Result, so both data.response and data.account must
        /// be present.
        /// </summary>
        protected override void PostProcessing(BaseResponse<CreateAccountResponse> response)
        {
            var client = (APIClient)this.RestClient;
            client.Username = response.Result.username;
            client.Token = response.Result.authToken.ToSecureString();
            client.EmailAddress = response.data.account.email;
        }
    }
}
