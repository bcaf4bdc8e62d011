/*
 * Turns longitude and latitude into Mercator points. Project gives plain spherical Mercator
 * coordinates, and ConvertLatLongToXY fits them to a calibrated pixel map. Calibrate sets the
 * edges and size that ConvertLatLongToXY reads, and the constructor applies a default 1000 by 500
 * calibration.
 */
using System;

namespace VPNShared.Utils
{
	public class MapUtil
	{
		double mapWidth;
		double mapHeight;

		public double NwSwLog;
		public double SwNeLog;
		public double WeDirect;
		public double NsDirect;

		public MapUtil()
		{
			Calibrate(-61.0, 295.0, 306.0, -57.0, 1000, 500);
		}

		public double MapWidth
		{
			get { return mapWidth; }
			set { mapWidth = value; }
		}

		public double MapHeight
		{
			get { return mapHeight; }
			set { mapHeight = value; }
		}

		/// <summary>
		/// ConvertLatLongToXY reads nwSwLog as the left longitude, swNeLog as the right, weDirect
		/// as an x offset and nsDirect as the bottom latitude.
		/// </summary>
		public void Calibrate(double nwSwLog, double swNeLog, double weDirect, double nsDirect, double width, double height)
		{
			NwSwLog = nwSwLog;
			SwNeLog = swNeLog;
			WeDirect = weDirect;
			NsDirect = nsDirect;

			MapWidth = width;
			MapHeight = height;
		}

		/// <summary>
		/// Takes longitude first, unlike ConvertLatLongToXY; y becomes infinite at latitude ±90.
		/// </summary>
		public MapPoint Project(double lon, double lat)
		{
			var DEG_TO_RAD = 2 * Math.PI / 360;
			var latRad = lat * DEG_TO_RAD;
			var latSin = Math.Sin(latRad);
			var longDeg = 0.017453292519943;
			var mercConstR = 6378137.0;
			var y = mercConstR / 2 * Math.Log((1 + latSin) / (1 - latSin));
			var x = lon * longDeg * mercConstR;
			return new MapPoint(x, y);
		}

		public MapPoint ConvertLatLongToXY(double lat, double lon)
		{
			var h = MapWidth;
			var v = MapHeight;
			var lonLeft = NwSwLog;
			var lonRight = SwNeLog;
			var lonDelta = lonRight - lonLeft;
			var latBottom = NsDirect;
			var latBottomRad = latBottom * Math.PI / 180;

			// With the defaults, lon -61 gives x = 306 and lon 295 gives 356 * (1000 / 356) + 306
			// = 1306.
			var x = ((lon - lonLeft) * (h / lonDelta)) + WeDirect;

			lat = lat * Math.PI / 180;

			// Pixels per radian: 1000 / 356 * 360 / 2π ≈ 160.9 with the defaults.
			var worldMapWidth = h / lonDelta * 360 / 2 / Math.PI;
			var mapOffsetY = worldMapWidth / 2 * Math.Log((1 + Math.Sin(latBottomRad)) / (1 - Math.Sin(latBottomRad)));
			// Subtracting from the height puts the bottom latitude at y = v and moves northern
			// points toward 0, so lat -57 maps to y = 500 by default.
			var y = v - (worldMapWidth / 2 * Math.Log((1 + Math.Sin(lat)) / (1 - Math.Sin(lat))) - mapOffsetY);

			return new MapPoint(x, y);
		}
	}

	public class MapPoint
	{
		public MapPoint(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; set; }
		public double Y { get; set; }
	}
}
