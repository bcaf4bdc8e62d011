/*
 * Is a List<VPNServer>, so the JSON array payload deserializes directly into it.
 */
using System.Collections.Generic;

namespace VPNShared
{
    public class GetServerResponse: List<VPNServer>
    {
        public GetServerResponse()
        {
        }
    }
}
