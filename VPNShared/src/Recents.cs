/*
 * Remembers up to three recently used cities with timestamps, saved to recents.jdat in the data
 * directory. Add replaces any entry for the same city, drops the oldest when the list is full,
 * saves synchronously and raises RecentServersUpdated. RecentCities turns the names back into
 * VPNCity objects, newest first.
 */
using System;
using System.IO;
using Utilizr;
using Utilizr.Info;
using Utilizr.Conversion;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace VPNShared
{
    public class Recents: Loadable<Recents>
    {
        /// <summary>
        /// Non-public but marked JsonProperty, so it is still written to and read from the file.
        /// </summary>
        [JsonProperty]
        List<RecentEntry> RecentEntries { get; set; } = new List<RecentEntry>();

        public Recents() : base()
        {
        }

        public event EventHandler RecentServersUpdated;

        [JsonIgnore]
        public IEnumerable<VPNCity> RecentCities
        {
            get
            {
                // Sorts by Timestamp descending before looking up cities, so the most recent comes
                // first.
                return ServerList.Instance.GetCitiesByNames
                (
                    RecentEntries.OrderByDescending(i => i.Timestamp).Select(i => i.CityName).ToList()
                );
            }
        }

        public void Add(VPNServer server)
        {
            // Dropping the same city first means reusing it refreshes its timestamp instead of
            // taking a second slot.
            RecentEntries.RemoveAll(i => i.CityName == server.City);
            // Caps the list at three: with Paris, Rome and Oslo stored, adding Berlin removes
            // whichever has the smallest Timestamp.
            if (this.RecentEntries.Count >= 3)
            {
                var oldestEntry = this.RecentEntries.OrderBy(i => i.Timestamp).First();
                RecentEntries.Remove(oldestEntry);
            }

            RecentEntries.Add(new RecentEntry
            {
                CityName = server.City,
                Timestamp = DateTime.UtcNow.ToUnixTimestamp()
            });
            SaveInstance();
            OnRecentServersUpdated();
        }

        public void Add(VPNCity city)
        {
            // Records only the city's first server; a city with no servers is ignored.
            var servers = city.GetServers();
            if (servers.Count == 0)
                return;

            Add(servers[0]);
        }

        public void Clear(bool andSave = true)
        {
            // Clearing raises no RecentServersUpdated, and andSave false leaves the file
            // unchanged.
            this.RecentEntries.Clear();
            if (andSave)
            {
                SaveInstance();
            }
        }

        protected override string CustomDesializeStep(string source)
        {
            return source;
        }

        protected override string CustomSerializeStep(string source)
        {
            return source;
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "recents.jdat");
        }

        protected virtual void OnRecentServersUpdated()
        {
            if (RecentServersUpdated == null)
                return;

            RecentServersUpdated(this, new EventArgs());
        }
    }

    public class RecentEntry
    {
        public RecentEntry()
        {
        }

        public string CityName { get; set; }

        public int Timestamp { get; set; }
    }
}
