/*
 * A server cell for search results that bolds matches of the search term in the city name, shown
 * in Title, and in the country name, shown in subtitle, using NSStringUtil.highlightedString.
 */
using System;

using Foundation;
using AppKit;
using GUI.Mac.Util;
using VPNShared.Servers;
using VPNShared;

namespace GUI.Mac.View
{
	[Register ("ServerSearchCell")]
    public class ServerSearchCell : ServerCell
	{
		#region Constructors

		// Called when created from unmanaged code
		public ServerSearchCell (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion
        private string _searchTerm;

        [Outlet]
        NSTextField subtitle { get; set; }

        public override VPNCity City
        {
            get
            {
                return base.City;
            }
            set
            {
                base.City = value;

                // Only the subtitle is highlighted again here; Title gets its highlight when
                // SearchTerm is set, which must come after City because that setter reads City.
                this.subtitle.AttributedStringValue = NSStringUtil.highlightedString(City.CountryName, _searchTerm, NSFont.BoldSystemFontOfSize(subtitle.Font.PointSize));
            }
        }

        public string SearchTerm
        {
            get
            {
                return this._searchTerm;
            }
            set
            {
                this._searchTerm = value;
                // The bold font takes each field's current point size, so matches change only in
                // weight; a null or empty term leaves the text unhighlighted.
                Title.AttributedStringValue = NSStringUtil.highlightedString(City.City, _searchTerm, NSFont.BoldSystemFontOfSize(Title.Font.PointSize));
                subtitle.AttributedStringValue = NSStringUtil.highlightedString(City.CountryName, _searchTerm, NSFont.BoldSystemFontOfSize(subtitle.Font.PointSize));
            }
        }

        void ReleaseDesignerOutlets ()
        {
            if (subtitle != null) {
                subtitle.Dispose ();
                subtitle = null;
            }
        }
	}
}
