/*
 * A table cell view whose one behavior is setting the text of its title field, an outlet connected
 * from the nib.
 */
using System;

using Foundation;
using AppKit;

namespace GUI.Mac.View
{
    [Register ("HeaderCell")]
    public class HeaderCell : NSTableCellView
    {
        #region Constructors

        // Called when created from unmanaged code
        public HeaderCell (IntPtr handle) : base (handle)
        {
            Initialize ();
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public HeaderCell (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        // Shared initialization code
        void Initialize ()
        {
        }

        #endregion

        [Outlet]
        NSTextField title { get; set; }

        public void SetTitle(string title)
        {
            // Needs the outlet connected; before the nib has set it, title is null and this call
            // throws.
            this.title.StringValue = title;
        }

        /// <summary>
        /// Disposes the title outlet and clears the reference.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (title != null) {
                title.Dispose ();
                title = null;
            }
        }
    }
}
