/*
 * Payload of the config call with secret and cert strings.
 */
namespace VPNShared
{
    public class GetSecretResponse
    {
        public GetSecretResponse()
        {
        }

        public string secret { get; set; }
		public string cert { get; set; }
	}


}
