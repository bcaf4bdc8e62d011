/*
 * Asks the API for a push auth token and channel name, sent as a GET to the push endpoint and
 * wrapped in the shared base response.
 */
using Utilizr.Logable;
using Utilizr.Rest;

namespace VPNShared
{
    public class GetPushTokenResponse
    {
        public string authToken { get; set; }
        public int ttl { get; set; }
        public int remainingTtl { get; set; }
        public string channelName { get; set; }
    }

    /// <summary>
    /// RTMClient sends this when its stored token or channel is empty or close to expiry.
    /// </summary>
    public class GetPushTokenRequest : AbstractRequest<BaseResponse<GetPushTokenResponse>>
    {
        public override string Endpoint => "push";
        public override RequestMethod Method => RequestMethod.GET;
        
        protected override BaseResponse<GetPushTokenResponse> GetObjectForResponseLogging(BaseResponse<GetPushTokenResponse> response)
        {
            // Replaces the token with a fixed mask on the response passed in, before it is
            // returned for logging.
            response.Result.authToken = "####";
            return response;
        }
    }
}
