/*
 * Button that shows a city's flag and a tooltip naming the city and country, with its own cursor
 * and separate single- and double-click events. Setting City redraws at once, and AwakeFromNib
 * reapplies the details so a city assigned before the nib finished loading still appears. Click
 * events come from MouseDown's click count rather than target-action.
 */
using System;

using AppKit;
using Foundation;
using VPNShared;

namespace View
{
	[Register ("FlagButton")]
	public class FlagButton : NSButton
	{
		VPNCity _city;

		public NSCursor Cursor { get; set; } = NSCursor.PointingHandCursor;

		public event EventHandler Clicked;
		public event EventHandler DoubleClicked;

		public VPNCity City
		{
			get { return _city; }
			set {

				_city = value;
				SetCityDetails();
			}
		}

		public FlagButton (IntPtr handle) : base (handle)
		{
			Initialize();
		}

		[Export ("initWithCoder:")]
		public FlagButton (NSCoder coder) : base (coder)
		{
			Initialize();
		}

		void Initialize()
		{
			// Target-action is sent on right mouse down; left clicks reach listeners through
			// Clicked and DoubleClicked instead.
			SendActionOn(NSEventType.RightMouseDown);
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			SetCityDetails();
		}

		void SetCityDetails()
		{
			if(City == null)
				return;

			// For CountryCode "DE" in city "Berlin", the image is "flag_de_large" and the tooltip
			// reads "Berlin", a newline, then "Germany (DE)".
			Image = NSImage.ImageNamed(string.Format("flag_{0}_large", City.CountryCode.ToLower ()));
			ToolTip = string.Format("{0}{1}{2} ({3})", City.City, Environment.NewLine, City.CountryName, City.CountryCode);
		}


		public override void ResetCursorRects ()
		{
			// A null Cursor falls back to AppKit's default cursor rects.
			if(Cursor == null)
				base.ResetCursorRects ();
			else
				AddCursorRect (Bounds, Cursor);
		}

		public override void MouseDown (NSEvent theEvent)
		{
			base.MouseDown (theEvent);

			// A double-click raises Clicked on its first press (count 1) and DoubleClicked on the
			// second (count 2 or more).
			if (theEvent.ClickCount < 2)
				OnClicked ();
			else
				OnDoubleClicked ();
		}

		protected virtual void OnClicked()
		{
			var onClicked = Clicked;
			if (onClicked != null)
				onClicked(this, new EventArgs());
		}

		protected virtual void OnDoubleClicked()
		{
			var onDoubleClicked = DoubleClicked;
			if (onDoubleClicked != null)
				onDoubleClicked(this, new EventArgs());
		}
	}
}
