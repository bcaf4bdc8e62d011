/*
 * Groups the servers of one city into a single object that reads its name, region, country and
 * position from the first server and answers plan and favourite questions from all of them.
 * ListFromServerList builds these groups from a flat server list, Add refuses a server from
 * another city, and GetRandomUsableServer picks one usable server. Equality goes by city name
 * alone, while ordering compares country name plus city name, ignoring case.
 */
using Utilizr;
using Utilizr.Conversion;
using Utilizr.Logging;
using Utilizr.Network.Dtos;
using Utilizr.OpenVpn;
using Utilizr.Network;

using System.Collections.Generic;
using System.Linq;
using System;

namespace VPNShared
{
	public class VPNCity : IComparable<VPNCity>, IComparable
	{
		List<VPNServer> _servers;

		/// <summary>
		/// Starting from one server keeps _servers non-empty, which every _servers[0] property
		/// relies on.
		/// </summary>
		public VPNCity(VPNServer server)
		{
			this._servers = new List<VPNServer>();
			this.Add(server);
		}

		public string City
		{
			get { return this._servers[0].City; }
		}

		public string Region
		{
			get { return this._servers[0].Region; }
		}

		public string CountryCode
		{
			get { return this._servers[0].CountryCode; }
		}

		public string CountryName
		{
			get { return this._servers[0].CountryName; }
		}

		public bool CanUseWithPlan
		{
			get { return this._servers.Any(i => i.CanUseWithPlan); }
		}

		public double Longditude
		{
			get { return this._servers[0].Longditude; }
		}

		public double Latitude
		{
			get { return this._servers[0].Latitude; }
		}

		public bool IsFavourite
		{
			get { return Favourites.Instance.CityIsFavourite(this); }
			// Setting delegates to the Favourites singleton, so each assignment raises its events
			// and saves its file.
			set
			{
				if (value)
				{
					Favourites.Instance.Add(this);
				}
				else
				{
					Favourites.Instance.Remove(this);
				}
			}
		}

		public bool ContainsUsableSuperServer
		{
			get
			{
				return this._servers.Any(i => i.CanUseWithPlan && i.IsSuper);
			}
		}

		public List<VPNServer> GetServers()
		{
			// Returns a new list, so callers can change it without changing this city's servers.
			return this._servers.ToList();
		}

		public void Add(VPNServer server)
		{
			// City names are compared exactly, so "paris" and "Paris" count as different cities.
			if (this._servers.Count > 0 && server.City != this._servers[0].City)
			{
				throw new ArgumentException("Servers must belong to the same name");
			}

			this._servers.Add(server);
		}

		/// <summary>
		/// Returns a random usable server, preferring 'super' servers
		/// </summary>
		/// <returns></returns>
		public VPNServer GetRandomUsableServer()
		{
			if (!this.CanUseWithPlan)
				return null;
			// Seeded from the current Unix timestamp, so calls with the same timestamp value pick
			// the same index.
			var r = new Random(DateTime.UtcNow.ToUnixTimestamp());

			var array = this._servers
				.Where(i => i.CanUseWithPlan && i.IsSuper).ToArray();
			
			// Falls back to any usable server; the CanUseWithPlan check above guarantees this
			// array is not empty.
			if (array == null || array.Length == 0)
			{
				array = this._servers
					.Where(i => i.CanUseWithPlan).ToArray();
			}

			return array[r.Next(0, array.Length)];
		}

		public bool MeetsSearchCriteria(string searchCriteria)
		{
			if (this._servers.Count == 0)
				return false;

			return this._servers[0].MeetsSearchCriteria(searchCriteria);
		}

		//comparison (for ordering)
		public int CompareTo(VPNCity other)
		{
			// Concatenation makes France with Paris compare as "FranceParis", so country sorts
			// first, then city.
			return string.Compare(CountryName + City, other.CountryName + other.City, StringComparison.OrdinalIgnoreCase);
		}

		public int CompareTo(object obj)
		{
			VPNCity city = obj as VPNCity;
			// Anything that is not a VPNCity, including null, compares as equal.
			if (city == null)
				return 0;

			return CompareTo(city);
		}

		//equality
		public override bool Equals(object obj)
		{
			VPNCity other = obj as VPNCity;
			if (other != null)
				return this.Equals(other);

			return base.Equals(obj);
		}

		public bool Equals(VPNCity obj)
		{
			return City == obj.City;
		}
		#region overloads

		public static bool operator ==(VPNCity a, VPNCity b)
		{
			// If both are null, or both are same instance, return true.
			if (Object.ReferenceEquals(a, b))
			{
				return true;
			}

			// If one is null, but not both, return false.
			if (((object)a == null) || ((object)b == null))
			{
				return false;
			}

			// Return true if the fields match:
			return a.City == b.City;
		}

		public static bool operator !=(VPNCity a, VPNCity b)
		{
			return !(a == b);
		}

		public static bool operator >(VPNCity a, VPNCity b)
		{
			return a.CompareTo(b) > 0;
		}

		public static bool operator <(VPNCity a, VPNCity b)
		{
			return a.CompareTo(b) < 0;
		}

		#endregion

		public static List<VPNCity> ListFromServerList(IEnumerable<VPNServer> servers)
		{
			var list = new List<VPNCity>();
			var dict = new Dictionary<string, VPNCity>();
			foreach (var server in servers)
			{
				VPNCity city = null;
				// The dictionary finds a city's group while the list keeps first-seen order:
				// London, Paris, London gives [London(2), Paris(1)].
				if (!dict.TryGetValue(server.City, out city))
				{
					dict[server.City] = city = new VPNCity(server);
					list.Add(city);
				}
				else
				{
					city.Add(server);
				}
			}
			return list;
		}

	}
}
