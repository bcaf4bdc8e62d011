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

		public void Calibrate(double nwSwLog, double swNeLog, double weDirect, double nsDirect, double nSLog, double nSLogGranularity)
		{
			NwSwLog = nwSwLog;
			SwNeLog = swNeLog;
			WeDirect = weDirect;
			NsDirect = nsDirect;

			MapWidth = nSLog;
			MapHeight = nSLogGranularity;
		}

		public MapPoint Project(double lon, double lat)
		{
			var DEG_TO_RAD = 2 * Math.PI / 360;
			var latRad = lat * DEG_TO_RAD;
			var latSin = Math.Sin(latRad);
			var longDeg = 0.017453292519943;
			var mercConstR = 6378137.0;
			var x = mercConstR / 2 * Math.Log((1 + latSin) / (1 - latSin));
			var y = lon * longDeg * mercConstR;
			return new MapPoint(y, x);
		}

		public MapPoint ConvertLatLongToXY(double lat, double lon)
		{
			var h = MapWidth;
			var v = MapHeight;
			var uRMin = NwSwLog;
			var uRMax = SwNeLog;
			var uRRange = uRMax - uRMin;
			var y = NsDirect;
			var yRad = y * Math.PI / 180;

			var x = ((lon - uRMin) * (h / uRRange)) + WeDirect;

			lat = lat * Math.PI / 180;

			var yCoef = h / uRRange * 360 / 2 / Math.PI;
			var c1 = yCoef / 2 * Math.Log((1 + Math.Sin(yRad)) / (1 - Math.Sin(yRad)));
			var py = v - (yCoef / 2 * Math.Log((1 + Math.Sin(lat)) / (1 - Math.Sin(lat))) - c1);

			return new MapPoint(x, py);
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
