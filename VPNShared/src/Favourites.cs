/*
 * Keeps the user's favourite cities as a list of city names, saved to favs.jdat in the data
 * directory and turned back into VPNCity objects through ServerList. Add and Remove change the
 * list and save in the background, while Update replaces the whole list and saves before
 * returning. Writes to CityNames go through LOCK, and each change raises CityAdded, CityRemoved or
 * Updated.
 */
using Utilizr;
using System;
using System.Collections.Generic;
using System.Collections;
using Utilizr.Security;
using Newtonsoft.Json;
using Utilizr.Logging;
using System.IO;
using Utilizr.Async;
using System.Linq;
using Utilizr.Info;
using Utilizr.Network;
using Utilizr.Network.Dtos;

namespace VPNShared
{
    public class Favourites: Loadable<Favourites>
    {
        /// <summary>
        /// Guards CityNames in Add, Remove and Update; CityIsFavourite and FavouriteCities read
        /// without it.
        /// </summary>
        private object LOCK = new object();

        public List<string> CityNames { get; set; } = new List<string>();

        public Favourites()
            : base()
        {
        }       

        public event FavouriteCityDelegate CityAdded;
        public event FavouriteCityDelegate CityRemoved;
        public event EventHandler Updated;

        [JsonIgnore]
        public IEnumerable<VPNCity> FavouriteCities
        {
            get
            {
                // Resolved from the current names on every read, so no VPNCity is held here.
                return ServerList.Instance.GetCitiesByNames(CityNames);
            }
        }

        public void Add(VPNCity city)
        {
            lock (LOCK)
            {
                if (CityNames == null) CityNames = new List<string>();
                if (!CityNames.Contains(city.City))
                {
                    CityNames.Add(city.City);
                }
                // CityAdded fires and the file is saved even when the name was already present,
                // and both run while LOCK is held, so handlers run inside the lock.
                OnCityAdded(city);
                SaveInstanceAsync();
            }
        }

        public void Remove(VPNCity city)
        {
            // Removes every entry equal to the city's name; the event and the save then run
            // outside the lock.
            lock (LOCK)
                CityNames.RemoveAll(i => i == city.City);

            OnCityRemoved(city);
            SaveInstanceAsync();
        }

        public bool CityIsFavourite(VPNCity city)
        {
            return CityNames != null && CityNames.Contains(city.City);
        }

        protected virtual void OnCityAdded(VPNCity city)
        {
            if (CityAdded == null)
                return;

            CityAdded(this, city);
        }

        protected virtual void OnCityRemoved(VPNCity city)
        {
            if (CityRemoved == null)
                return;

            CityRemoved(this, city);
        }

        public void Update(string[] cityNames)
        {
                lock (LOCK)
                {
                    if (CityNames == null) CityNames = new List<string>();
                    CityNames.Clear();
                    // Repeats are skipped so the first occurrence sets the order: ["Oslo", "Rome",
                    // "Oslo"] becomes ["Oslo", "Rome"].
                    foreach (string cityName in cityNames)
                    {
                        if (CityNames.Contains(cityName))
                            continue;

                        CityNames.Add(cityName);
                    }
                }
                // Saves synchronously before Updated fires, so listeners see a list already
                // written.
                SaveInstance();
                OnUpdated();
        }

        protected virtual void OnUpdated()
        {
            if (Updated == null)
                return;

            Updated(this, new EventArgs());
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
            return Path.Combine(AppInfo.DataDirectory, "favs.jdat");
        }
    }
}
