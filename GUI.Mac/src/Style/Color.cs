/*
 * Converts 0–255 channel values to the 0–1 range NSColor expects.
 */
using AppKit;

namespace Style
{
	public static class Color
	{
		public static NSColor FromRgba(int red, int green, int blue, int alpha)
		{
			return NSColor.FromRgba(red / 255f, green / 255f, blue / 255f, alpha / 255f);
		}
	}
}
