/*
 * Shows one city in a server table row: its name, a flag image named from the country code, a star
 * for its favourite state and a label when that city is connected. Setting City fills all of
 * these, and the star button toggles the favourite directly on the city object. Mouse presses
 * become single-click or double-click events carrying the city. The Has properties let a table
 * adapter check whether handlers are attached.
 */
using System;

using Foundation;
using AppKit;
using Engine.Mac;
using VPNShared;

namespace GUI.Mac.View
{
    [Register ("ServerCell")]
    public class ServerCell : NSTableCellView
    {
        VPNCity _city;

        #region Constructors

        // Called when created from unmanaged code
        public ServerCell (IntPtr handle) : base (handle)
        {
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public ServerCell (NSCoder coder) : base (coder)
        {
        }

        #endregion

        [Outlet]
        protected NSTextField Title { get; set; }

        [Outlet]
        protected NSImageView FlagImage { get; set; }

        [Outlet]
        protected NSButton FavouriteButton { get; set; }

        [Outlet]
        protected NSTextField ConnectedLabel { get; set; }

        public event EventHandler<VPNCity> ServerCellClicked;
        public event EventHandler<VPNCity> ServerCellDoubleClicked;

        public bool HasClickHandler { get { return ServerCellClicked != null; } }

        public bool HasDoubleClickHandler { get { return ServerCellDoubleClicked != null; } }

        public virtual VPNCity City
        {
            get
            {
                return _city;
            }
            set
            {
                _city = value;

                // The value must not be null, because every line below reads from it.
                Title.StringValue = value.City;
                // Image names are built from the lower-cased code, so code US gives flag_us_large.
                FlagImage.Image = NSImage.ImageNamed(string.Format("flag_{0}_large", value.CountryCode.ToLower()));
                FavouriteButton.Title = value.IsFavourite ? "★" : "☆";
                var controller = VPNApp.AppState.VPNController as MacVPNController;
                // The label stays hidden unless the controller is the Mac implementation and
                // reports this city as connected.
                ConnectedLabel.Hidden = controller == null || !controller.IsCityConnected(value);
            }
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();

            FavouriteButton.Activated += (sender, e) =>
            {
                // The button can be pressed before a city is assigned, in which case it does
                // nothing.
                if (City == null)
                    return;

                City.IsFavourite = !City.IsFavourite;
                FavouriteButton.Title = City.IsFavourite ? "★" : "☆";
            };
        }

        public override void MouseDown (NSEvent theEvent)
        {
            base.MouseDown (theEvent);

            // A click count below 2 is a single click, so a double click still sends the
            // single-click event on its first press.
            var handler = theEvent.ClickCount < 2 ? ServerCellClicked : ServerCellDoubleClicked;
            if (handler != null && City != null)
                handler (this, City);
        }

        void ReleaseDesignerOutlets ()
        {
            if (Title != null) {
                Title.Dispose ();
                Title = null;
            }

            if (FlagImage != null) {
                FlagImage.Dispose ();
                FlagImage = null;
            }

            if (FavouriteButton != null) {
                FavouriteButton.Dispose ();
                FavouriteButton = null;
            }

            if (ConnectedLabel != null) {
                ConnectedLabel.Dispose ();
                ConnectedLabel = null;
            }
        }
    }
}
