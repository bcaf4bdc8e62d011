/*
 * Is a List<VPNServer>, so a JSON array maps straight onto the payload.
 */
using System.Collections.Generic;

namespace VPNShared
{
    public class GetQuickConnectResponse: List<VPNServer>
    {
        public GetQuickConnectResponse()
        {
        }
    }
}
