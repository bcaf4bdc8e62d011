/*
 * Builds an attributed copy of a string in which every case-insensitive match of a search term
 * gets the given font.
 */
using System;
using Foundation;
using AppKit;
using CoreText;

namespace GUI.Mac.Util
{
	public static class NSStringUtil
	{
		public static NSAttributedString highlightedString(string fromString, string searchTerm, NSFont font)
		{
			NSMutableAttributedString attiString = new NSMutableAttributedString(fromString);
			if (string.IsNullOrEmpty(searchTerm))
			{
				return attiString;
			}

			int startLocation = 0;

			while(true)
			{
				// Matches don't overlap, because the search resumes after each match: "Amsterdam"
				// with "am" marks ranges (0,2) and (7,2). A null or empty term returns the plain
				// string.
				int range = fromString.ToLower().IndexOf(searchTerm.ToLower(), startLocation);
				if (range < 0) {
					break;
				}

				attiString.AddAttributes(new CTStringAttributes { Font = new CTFont(font.FontName, font.PointSize) }, new NSRange(range, searchTerm.Length));
				startLocation = range + searchTerm.Length;
			}

			return attiString;
		}
	}
}
