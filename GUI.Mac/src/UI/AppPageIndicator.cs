/*
 * Shows a centred row of page dots and tracks which page is selected. Setting the count rebuilds
 * the dots from the current bounds. Setting the selection recolours the dots and raises
 * SelectionChanged.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;
using Util;

namespace UI
{
	public class PageSelectionChangedEventArgs : EventArgs
	{
		public PageSelectionChangedEventArgs(nint newSelectedIndex)
		{
			NewSelectedIndex = newSelectedIndex;
		}

		public nint NewSelectedIndex { get; private set; }
	}

	/// <summary>
	/// A row of page dots; the selected page's dot is blue.
	/// </summary>
	[Register("AppPageIndicator")]
	public class AppPageIndicator : NSView
	{
		const int DOT_SIZE = 8;
		const int DOT_SPACING = 8;

		readonly List<NSView> _dots = new List<NSView>();
		/// <summary>
		/// A value of -1 means no page is selected, so no dot is blue until SelectedIndex is set.
		/// </summary>
		nint _selectedIndex = -1;

		public AppPageIndicator(IntPtr handle) : base(handle)
		{
		}

		[Export("initWithCoder:")]
		public AppPageIndicator(NSCoder coder) : base(coder)
		{
		}

		public event EventHandler<PageSelectionChangedEventArgs> SelectionChanged;

		public nint IndicatorCount
		{
			get { return _dots.Count; }
			set
			{
				foreach (var dot in _dots)
					dot.RemoveFromSuperview();
				_dots.Clear();

				// Centres the row. For example, 3 dots in a 100-wide view give (100 - 48 + 8) / 2
				// = 30, so the dots start at 30, 46 and 62.
				var left = (Bounds.Width - value * (DOT_SIZE + DOT_SPACING) + DOT_SPACING) / 2;
				for (int i = 0; i < value; i++)
				{
					var dot = new NSView(new CGRect(left + i * (DOT_SIZE + DOT_SPACING), (Bounds.Height - DOT_SIZE) / 2, DOT_SIZE, DOT_SIZE));
					dot.WantsLayer = true;
					dot.Layer.CornerRadius = DOT_SIZE / 2;
					_dots.Add(dot);
					AddSubview(dot);
				}
				UpdateDots();
			}
		}

		public nint SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				_selectedIndex = value;
				UpdateDots();
				// Raised on every set, even when the index is unchanged.
				SelectionChanged?.Invoke(this, new PageSelectionChangedEventArgs(value));
			}
		}

		public void Next()
		{
			if (_dots.Count > 0)
				SelectedIndex = (_selectedIndex + 1) % _dots.Count;
		}

		void UpdateDots()
		{
			for (int i = 0; i < _dots.Count; i++)
				_dots[i].Layer.BackgroundColor = (i == _selectedIndex ? ColorHelper.BLUE_COLOR : NSColor.FromDeviceWhite(0.85f, 1)).CGColor;
		}
	}
}
