/*
 * Plan payload: name, plan code, expiry as a DateTime and a discount percentage.
 */
using System;

namespace VPNShared
{
    public class GetPlanResponse
    {
        public GetPlanResponse()
        {
        }

        public string name { get; set; }
      
        public string planCode { get; set; }

        public DateTime expiry { get; set; }

        public int discountPercentage { get; set; }
    }
}
