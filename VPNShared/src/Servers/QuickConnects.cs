/*
 * Keeps the quick-connect city names in quickconnects.jdat and turns them into VPNCity objects on
 * each read by looking them up in ServerList.Instance, so a name with no matching server drops
 * out. Update replaces the names, saves them, then raises QuickConnectsUpdated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Utilizr;
using Utilizr.Info;

namespace VPNShared.Servers
{
    /// <summary>
    /// The cities the API suggests for quick connect, in its order.
    /// </summary>
    public class QuickConnects : Loadable<QuickConnects>
    {
        public QuickConnects() : base()
        {
        }

        public List<string> CityNames { get; set; } = new List<string>();

        public event EventHandler QuickConnectsUpdated;

        [JsonIgnore]
        public IEnumerable<VPNCity> QuickConnectCities
        {
            get { return ServerList.Instance.GetCitiesByNames(CityNames); }
        }

        public void Update(string[] cityNames)
        {
            // Distinct keeps the first occurrence in order, so [Paris, Rome, Paris] becomes
            // [Paris, Rome]. A null array throws here, before anything is saved.
            CityNames = cityNames.Distinct().ToList();
            SaveInstance();
            QuickConnectsUpdated?.Invoke(this, EventArgs.Empty);
        }

        protected override string getLoadPath()
        {
            return Path.Combine(AppInfo.DataDirectory, "quickconnects.jdat");
        }
    }
}
