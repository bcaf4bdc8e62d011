using System.Globalization;
using AppKit;

namespace Util
{
	public static class NSColorExtensions
	{
		/// <summary>
		/// Colour from a "#rrggbb" string; the receiver only gives the call its extension form.
		/// </summary>
		public static NSColor FromHex(this NSColor color, string hex, float alpha = 1f)
		{
			var rgb = int.Parse(hex.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return NSColor.FromRgba(((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f, alpha);
		}
	}
}
