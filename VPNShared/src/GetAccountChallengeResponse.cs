/*
 * Payload of the challenge call: a single challengeToken string.
 */
namespace VPNShared
{
    public class GetAccountChallengeResponse
    {
        public GetAccountChallengeResponse()
        {
        }

        public string challengeToken { get; set; }
    }
}
