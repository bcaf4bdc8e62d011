/*
 * Checks shared model singletons against a fixed five-server list: Favourites and Recents
 * persistence, city grouping and search in ServerList, push-message decoding in MessageFactory,
 * and the MapUtil projection. SeedServers replaces the list at the start of the tests that need
 * it, so their results don't rest on servers left by earlier tests. Reload reads the JSON file
 * that a singleton saved under AppInfo.DataDirectory, which shows that the data reached disk and
 * not just memory.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Utilizr.Info;
using VPNShared;
using VPNShared.Utils;
using Xunit;

namespace Tests
{
	public class SharedTests
	{
		static VPNServer Server(string host, string city, string country)
		{
			// Every test server shares country code "xx" and is usable on the plan, so only city,
			// country and host name set them apart.
			return new VPNServer { ServerName = host, City = city, CountryName = country, CountryCode = "xx", CanUseWithPlan = true };
		}

		static void SeedServers()
		{
			ServerList.Instance.Update(new[]
			{
				Server("de1.test", "Berlin", "Germany"),
				Server("fr1.test", "Paris", "France"),
				Server("fr2.test", "Paris", "France"),
				Server("fr3.test", "Lyon", "France"),
				Server("es1.test", "Madrid", "Spain"),
			});
		}

		static T Reload<T>(string file)
		{
			return JsonConvert.DeserializeObject<T>(File.ReadAllText(Path.Combine(AppInfo.DataDirectory, file)));
		}

		[Fact]
		public void FavouritesAndRecentsAreKeptAcrossAReload()
		{
			SeedServers();
			// "Atlantis" has no server and the second "Paris" repeats one, so both are dropped and
			// the first-seen order is kept.
			Favourites.Instance.Update(new[] { "Paris", "Atlantis", "Berlin", "Paris" });
			Assert.Equal(new[] { "Paris", "Berlin" }, Reload<Favourites>("favs.jdat").FavouriteCities.Select(c => c.City));

			Recents.Instance.Clear();
			Recents.Instance.Add(Server("fr3.test", "Lyon", "France"));
			Recents.Instance.Add(Server("es1.test", "Madrid", "Spain"));
			// Gaps of just over a second separate the adds whose order the assertion checks. Lyon,
			// added first, is not among the reloaded recents.
			Thread.Sleep(1001);
			Recents.Instance.Add(Server("de1.test", "Berlin", "Germany"));
			Thread.Sleep(1001);
			Recents.Instance.Add(Server("fr1.test", "Paris", "France"));
			Assert.Equal(new[] { "Paris", "Berlin", "Madrid" }, Reload<Recents>("recents.jdat").RecentCities.Select(c => c.City));
		}

		[Fact]
		public void CitiesAreGroupedFromTheServerListAndFoundBySearchText()
		{
			SeedServers();
			var cities = ServerList.Instance.Cities.ToList();
			Assert.Equal(new[] { "Lyon", "Paris", "Berlin", "Madrid" }, cities.Select(c => c.City));
			// Index 1 is Paris, which groups fr1.test and fr2.test.
			Assert.Equal(2, cities[1].GetServers().Count);
			// Search ignores case and matches the country as well, so "fRaN" finds both French
			// cities.
			Assert.Equal(new[] { "Lyon", "Paris" }, cities.Where(c => c.MeetsSearchCriteria("fRaN")).Select(c => c.City));
			Assert.Equal(new[] { "Berlin" }, cities.Where(c => c.MeetsSearchCriteria("BERL")).Select(c => c.City));
			Assert.Equal("Paris", ServerList.Instance.FindServerByHostname("FR2.TEST").City);
		}

		[Fact]
		public void PushMessageIsDecodedByItsTypeAndAnUnknownTypeGivesNull()
		{
			var added = MessageFactory.DeserialiseMessage("{\"messageType\":\"favouriteAdded\",\"data\":{\"cityName\":\"Paris\"}}");
			Assert.Equal("Paris", Assert.IsType<FavouriteAdded>(added).CityName);
			Assert.IsType<RefreshServerList>(MessageFactory.DeserialiseMessage("{\"messageType\":\"refreshServers\",\"data\":{}}"));
			// The type name must match exactly: "RefreshServers" with a capital R decodes to null.
			Assert.Null(MessageFactory.DeserialiseMessage("{\"messageType\":\"RefreshServers\",\"data\":{}}"));
		}

		[Fact]
		public void MapProjectionPlacesKnownPoints()
		{
			var map = new MapUtil();
			var corner = map.ConvertLatLongToXY(-57, -61);
			// The last argument is the number of decimal places both values are rounded to before
			// comparing.
			Assert.Equal(306, corner.X, 6);
			Assert.Equal(500, corner.Y, 6);
			var greenwichOnEquator = map.ConvertLatLongToXY(0, 0);
			Assert.Equal(477.348, greenwichOnEquator.X, 3);
			Assert.Equal(304.184, greenwichOnEquator.Y, 3);
		}
	}
}
