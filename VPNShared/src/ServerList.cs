using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;

namespace VPNShared
{
    /// <summary>
    /// The servers last fetched from the API, kept on disk so a connection can be restored before any API call.
    /// </summary>
    public class ServerList : Loadable<ServerList>
    {
        public ServerList() : base()
        {
        }

        public List<VPNServer> Servers { get; set; } = new List<VPNServer>();

        public event EventHandler Updated;

        [JsonIgnore]
        public IEnumerable<VPNCity> Cities
        {
            get { return VPNCity.ListFromServerList(Servers).OrderBy(i => i).ToList(); }
        }

        public void Update(VPNServer[] servers)
        {
            Servers = servers.ToList();
            SaveInstance();
            Updated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The cities with these names, in the order given; unknown names are skipped.
        /// </summary>
        public IEnumerable<VPNCity> GetCitiesByNames(List<string> names)
        {
            var cities = VPNCity.ListFromServerList(Servers).ToDictionary(i => i.City);
            return (names ?? new List<string>()).Distinct().Where(cities.ContainsKey).Select(i => cities[i]).ToList();
        }

        public VPNServer FindServerByHostname(string host)
        {
            return Servers.FirstOrDefault(i => string.Equals(i.ServerName, host, StringComparison.OrdinalIgnoreCase));
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "servers.jdat");
        }
    }
}
