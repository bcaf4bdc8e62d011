/*
 * Data block of the envelope: account, versions and plan beside the call-specific response.
 */
namespace VPNShared
{
    public class Data<TResponse>: IData
    {
        public Data()
        {
        }

        public GetAccountResponse account { get; set; }

        public GetVersionResponse versions { get; set; }

        public GetPlanResponse plan { get; set; }

        public TResponse response { get; set; }
    }
}
