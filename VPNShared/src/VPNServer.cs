/*
 * Server record with a case-insensitive text search and equality by host name, which makes servers
 * usable as hash keys and with Distinct.
 */
using System;

namespace VPNShared
{
    /// <summary>
    /// One VPN server as the API lists it. Two instances are equal when they name the same host.
    /// </summary>
    public class VPNServer
    {
        public string ServerName { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string CountryCode { get; set; }
        public string CountryName { get; set; }
        public bool CanUseWithPlan { get; set; }
        public bool IsSuper { get; set; }
        public string IKEv2RemoteId { get; set; }
        public double Latitude { get; set; }
        public double Longditude { get; set; }

        public bool MeetsSearchCriteria(string searchCriteria)
        {
            // Null or empty criteria match every server.
            if (string.IsNullOrEmpty(searchCriteria))
                return true;

            // The search matches anywhere in either field, ignoring case, so "lon" matches City
            // "London". A null City or CountryName is treated as empty and fails any non-empty
            // search.
            return (City ?? string.Empty).IndexOf(searchCriteria, StringComparison.OrdinalIgnoreCase) >= 0
                || (CountryName ?? string.Empty).IndexOf(searchCriteria, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public override bool Equals(object obj)
        {
            var other = obj as VPNServer;
            return other != null && string.Equals(ServerName, other.ServerName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Lower-casing mirrors the ignore-case Equals, so "Host" and "host" hash alike. A null
            // ServerName hashes as empty, consistent with Equals treating two null names as equal.
            return (ServerName ?? string.Empty).ToLowerInvariant().GetHashCode();
        }
    }
}
