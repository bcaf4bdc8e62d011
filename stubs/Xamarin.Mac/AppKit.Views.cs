// Stand-in for Xamarin.Mac's AppKit views and controls: they keep their state (frame, hidden, subviews,
// layer, values, images) and raise their events when the console clicks or types into them. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSResponder : NSObject
	{
		public NSResponder() { }
		public NSResponder(IntPtr handle) : base(handle) { }
		public NSResponder(NSCoder coder) { }

		public virtual NSResponder NextResponder => null;

		// like Cocoa, an event a responder doesn't handle goes on to the next responder (a view's superview)
		public virtual void MouseDown(NSEvent theEvent) => NextResponder?.MouseDown(theEvent);
		public virtual void MouseUp(NSEvent theEvent) => NextResponder?.MouseUp(theEvent);
		public virtual void MouseEntered(NSEvent theEvent) { }
		public virtual void MouseExited(NSEvent theEvent) { }
	}

	[Register("NSView")]
	public class NSView : NSResponder
	{
		readonly List<NSView> subviews = new List<NSView>();
		CALayer layer;
		internal NSWindow window;

		public NSView() { }
		public NSView(IntPtr handle) : base(handle) { }
		public NSView(NSCoder coder) { }
		public NSView(CGRect frameRect) { Frame = frameRect; }

		public virtual CGRect Frame { get; set; }
		public virtual CGRect Bounds
		{
			get => new CGRect(0, 0, Frame.Width, Frame.Height);
			set => SetFrameSize(value.Size);
		}
		public void SetFrameSize(CGSize newSize) => Frame = new CGRect(Frame.Location, newSize);

		public virtual bool Hidden { get; set; }
		public virtual bool WantsLayer { get; set; }
		// always there, so code that sets layer values before the nib asks for a layer keeps them
		public virtual CALayer Layer
		{
			// In AppKit, Layer stays null until WantsLayer is set, so reading it here can give a
			// layer where the real view has none.
			get => layer ?? (layer = new CALayer());
			set => layer = value;
		}
		public virtual nfloat AlphaValue { get; set; } = 1;
		public virtual NSViewResizingMask AutoresizingMask { get; set; }
		public virtual NSShadow Shadow { get; set; }
		public virtual NSFocusRingType FocusRingType { get; set; }
		public virtual string ToolTip { get; set; }
		public virtual string Identifier { get; set; }

		public NSView[] Subviews => subviews.ToArray();
		public NSView Superview { get; private set; }
		public virtual NSWindow Window => window ?? Superview?.Window;
		public override NSResponder NextResponder => Superview;

		// animations finish at once: the proxy is the view itself
		public NSObject Animator => this;

		public virtual void AddSubview(NSView aView) => AddSubview(aView, NSWindowOrderingMode.Above, null);

		public virtual void AddSubview(NSView aView, NSWindowOrderingMode place, NSView otherView)
		{
			aView.RemoveFromSuperview();
			int index = otherView == null ? -1 : subviews.IndexOf(otherView);
			if (index < 0)
				index = place == NSWindowOrderingMode.Below ? 0 : subviews.Count;
			else if (place != NSWindowOrderingMode.Below)
				index++;
			subviews.Insert(index, aView);
			aView.Superview = this;
		}

		public virtual void RemoveFromSuperview()
		{
			if (Superview == null)
				return;
			Superview.subviews.Remove(this);
			Superview = null;
		}

		public bool IsDescendantOf(NSView view)
		{
			for (var v = this; v != null; v = v.Superview)
				if (v == view)
					return true;
			return false;
		}

		public virtual void ResetCursorRects() { }
		public void AddCursorRect(CGRect aRect, NSCursor cursor) { }
		/// <summary>
		/// Tracking areas and cursor rects are not kept. AppKit uses them to send MouseEntered and
		/// MouseExited and to change the cursor.
		/// </summary>
		public void AddTrackingArea(NSTrackingArea trackingArea) { }
	}

	public class NSTrackingArea : NSObject
	{
		public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo) { }
	}

	public class NSControl : NSView
	{
		string stringValue = string.Empty;
		NSAttributedString attributedStringValue;

		public NSControl() { }
		public NSControl(IntPtr handle) : base(handle) { }
		public NSControl(NSCoder coder) : base(coder) { }

		public virtual string StringValue
		{
			get => stringValue;
			set { stringValue = value ?? string.Empty; attributedStringValue = null; }
		}
		public virtual NSAttributedString AttributedStringValue
		{
			get => attributedStringValue ?? new NSAttributedString(StringValue);
			set { StringValue = value?.Value; attributedStringValue = value; }
		}
		public virtual bool Enabled { get; set; } = true;
		public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize(NSFont.SystemFontSize);
		public virtual NSTextAlignment Alignment { get; set; }

		public event EventHandler Activated;

		internal NSEventType ActionMask { get; private set; } = NSEventType.LeftMouseUp;

		public nint SendActionOn(NSEventType mask)
		{
			var old = ActionMask;
			ActionMask = mask;
			return (nint)old;
		}

		// sends the control's action: raises Activated
		public virtual void PerformClick(NSObject sender)
		{
			if (Enabled)
				OnActivated();
		}

		protected void OnActivated() => Activated?.Invoke(this, EventArgs.Empty);
	}

	public class NSTextField : NSControl
	{
		public NSTextField() { }
		public NSTextField(IntPtr handle) : base(handle) { }
		public NSTextField(NSCoder coder) : base(coder) { }

		public virtual bool Editable { get; set; } = true;
		public virtual bool DrawsBackground { get; set; }
		public virtual NSColor BackgroundColor { get; set; }
		public virtual NSColor TextColor { get; set; }
		public virtual string PlaceholderString { get; set; }

		public event EventHandler Changed;
		public event EventHandler EditingEnded;

		// what the console's `type` does: the text replaced as a user types it, then the editing ends
		internal void Type(string text)
		{
			StringValue = text;
			Changed?.Invoke(this, EventArgs.Empty);
			EditingEnded?.Invoke(this, EventArgs.Empty);
		}
	}

	[Register("NSSecureTextField")]
	public class NSSecureTextField : NSTextField
	{
		public NSSecureTextField() { }
		public NSSecureTextField(IntPtr handle) : base(handle) { }
		public NSSecureTextField(NSCoder coder) : base(coder) { }
	}

	[Register("NSSearchField")]
	public class NSSearchField : NSTextField
	{
		public NSSearchField() { }
		public NSSearchField(IntPtr handle) : base(handle) { }
		public NSSearchField(NSCoder coder) : base(coder) { }
	}

	[Register("NSButton")]
	public class NSButton : NSControl
	{
		NSAttributedString attributedTitle;
		string title = string.Empty;

		public NSButton() { }
		public NSButton(IntPtr handle) : base(handle) { }
		public NSButton(NSCoder coder) : base(coder) { }

		public virtual string Title
		{
			get => title;
			set { title = value ?? string.Empty; attributedTitle = null; }
		}
		public virtual NSAttributedString AttributedTitle
		{
			get => attributedTitle ?? new NSAttributedString(Title);
			set { Title = value?.Value; attributedTitle = value; }
		}
		public virtual NSImage Image { get; set; }
		public virtual NSCellStateValue State { get; set; }
		public virtual bool Bordered { get; set; } = true;
		public NSButtonType ButtonType { get; private set; }

		public void SetButtonType(NSButtonType aType) => ButtonType = aType;

		public override void PerformClick(NSObject sender)
		{
			if (!Enabled)
				return;
			if (ButtonType == NSButtonType.Switch || ButtonType == NSButtonType.PushOnPushOff)
				State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
			else if (ButtonType == NSButtonType.Radio)
				State = NSCellStateValue.On;
			OnActivated();
		}

		// a button tracks the mouse itself and sends its action; the event goes no further
		public override void MouseDown(NSEvent theEvent) => PerformClick(this);
		public override void MouseUp(NSEvent theEvent) { }
	}

	[Register("NSPopUpButton")]
	public class NSPopUpButton : NSButton
	{
		readonly List<string> items = new List<string>();

		public NSPopUpButton() { }
		public NSPopUpButton(IntPtr handle) : base(handle) { }
		public NSPopUpButton(NSCoder coder) : base(coder) { }
		/// <summary>
		/// pullsDown is ignored, so a pull-down button acts here as a pop-up list whose selected
		/// item gives its title.
		/// </summary>
		public NSPopUpButton(CGRect buttonFrame, bool pullsDown) { Frame = buttonFrame; }

		public nint IndexOfSelectedItem { get; private set; } = -1;
		public string TitleOfSelectedItem => IndexOfSelectedItem < 0 ? null : items[(int)IndexOfSelectedItem];
		public override string Title { get => TitleOfSelectedItem ?? string.Empty; set => SelectItemWithTitle(value); }
		public nint ItemCount => items.Count;

		public void AddItem(string title)
		{
			// A title that is already present is added again here. AppKit's AddItem first removes
			// the existing item with that title.
			items.Add(title);
			if (IndexOfSelectedItem < 0)
				IndexOfSelectedItem = 0;
		}
		public void AddItems(string[] itemTitles)
		{
			foreach (var t in itemTitles)
				AddItem(t);
		}
		public void RemoveAllItems()
		{
			items.Clear();
			IndexOfSelectedItem = -1;
		}
		public void SelectItem(nint index) => IndexOfSelectedItem = index >= 0 && index < items.Count ? index : -1;
		public void SelectItemWithTitle(string title) => SelectItem(items.IndexOf(title));

		// clicking a pop-up opens its menu; the console's `type NAME ITEM` chooses an item and sends the action
		public override void MouseDown(NSEvent theEvent) { }
		internal void Choose(string title)
		{
			if (items.IndexOf(title) < 0)
				throw new ArgumentException("no item '" + title + "'; items: " + string.Join(", ", items));
			SelectItemWithTitle(title);
			OnActivated();
		}
	}

	[Register("NSImageView")]
	public class NSImageView : NSControl
	{
		public NSImageView() { }
		public NSImageView(IntPtr handle) : base(handle) { }
		public NSImageView(NSCoder coder) : base(coder) { }

		public virtual NSImage Image { get; set; }
	}

	[Register("NSBox")]
	public class NSBox : NSView
	{
		public NSBox() { }
		public NSBox(IntPtr handle) : base(handle) { }
		public NSBox(NSCoder coder) : base(coder) { }

		public virtual string Title { get; set; } = string.Empty;
		public virtual NSColor FillColor { get; set; }
		public virtual NSColor BorderColor { get; set; }
	}

	[Register("NSScrollView")]
	public class NSScrollView : NSView
	{
		NSView documentView;

		public NSScrollView() { }
		public NSScrollView(IntPtr handle) : base(handle) { }
		public NSScrollView(NSCoder coder) : base(coder) { }

		public virtual NSView DocumentView
		{
			get => documentView;
			set
			{
				documentView?.RemoveFromSuperview();
				documentView = value;
				if (value != null)
					AddSubview(value);
			}
		}
		public virtual bool HasVerticalScroller { get; set; }
		public virtual bool DrawsBackground { get; set; }
	}

	public class NSTableColumn : NSObject
	{
		public NSTableColumn() { }
		public NSTableColumn(string identifier) { Identifier = identifier; }
		public string Identifier { get; set; }
	}

	public class NSTableHeaderView : NSView
	{
	}

	[Register("NSTableCellView")]
	public class NSTableCellView : NSView
	{
		public NSTableCellView() { }
		public NSTableCellView(IntPtr handle) : base(handle) { }
		public NSTableCellView(NSCoder coder) : base(coder) { }

		public virtual NSTextField TextField { get; set; }
		public virtual NSImageView ImageView { get; set; }
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount(NSTableView tableView) => 0;
	}

	public class NSTableViewDelegate : NSObject
	{
		public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
		public virtual nfloat GetRowHeight(NSTableView tableView, nint row) => tableView.RowHeight;
		public virtual void SelectionDidChange(NSNotification notification) { }
	}

	// a view-based table: ReloadData asks the delegate for every row's view and keeps the rows as its subviews
	[Register("NSTableView")]
	public class NSTableView : NSControl
	{
		readonly List<NSView> rows = new List<NSView>();
		readonly List<NSTableColumn> columns = new List<NSTableColumn>();

		public NSTableView() { }
		public NSTableView(IntPtr handle) : base(handle) { }
		public NSTableView(NSCoder coder) : base(coder) { }

		public virtual NSTableViewDataSource DataSource { get; set; }
		public virtual NSTableViewDelegate Delegate { get; set; }
		public nint RowCount => rows.Count;
		public nint SelectedRow { get; private set; } = -1;
		public nint ClickedRow { get; private set; } = -1;
		public virtual nfloat RowHeight { get; set; } = 17;
		public virtual NSTableHeaderView HeaderView { get; set; }

		public event EventHandler DoubleClick;

		public void AddColumn(NSTableColumn tableColumn) => columns.Add(tableColumn);

		public void ReloadData()
		{
			foreach (var row in rows)
				row.RemoveFromSuperview();
			rows.Clear();
			var count = DataSource == null ? 0 : (int)DataSource.GetRowCount(this);
			nfloat y = 0;
			for (int i = 0; i < count; i++)
			{
				var height = Delegate == null ? RowHeight : Delegate.GetRowHeight(this, i);
				// Only the first column is ever passed, so each row gets one view. AppKit asks the
				// delegate for a view per column, and only for the rows in sight.
				var view = Delegate?.GetViewForItem(this, columns.FirstOrDefault(), i) ?? new NSView();
				view.Frame = new CGRect(0, y, Frame.Width, height);
				y += height;
				rows.Add(view);
				AddSubview(view);
			}
			if (SelectedRow >= count)
				SelectedRow = -1;
		}

		// loads the nib named after the identifier, the owner as its File's Owner
		public NSView MakeView(string identifier, NSObject owner)
		{
			// A new view is loaded on every call. AppKit first offers a view of that identifier
			// waiting for reuse, and returns null when nothing is known for the identifier.
			var view = NibLoader.LoadView(identifier, owner);
			view.Identifier = identifier;
			return view;
		}

		public void SelectRow(nint row, bool byExtendingSelection)
		{
			// byExtendingSelection is ignored: the selection is always the single given row,
			// including -1 or a row past the end.
			SelectedRow = row;
			Delegate?.SelectionDidChange(new NSNotification(this));
		}


		// a click that no row view handled: select the clicked row and send the action, or DoubleClick on a second click
		public override void MouseDown(NSEvent theEvent)
		{
			var row = rows.FindIndex(r => theEvent.Target != null && theEvent.Target.IsDescendantOf(r));
			if (row < 0 || !Enabled)
				return;
			ClickedRow = row;
			if (theEvent.ClickCount < 2)
			{
				SelectRow(row, false);
				OnActivated();
			}
			else
				DoubleClick?.Invoke(this, EventArgs.Empty);
		}

		public override void MouseUp(NSEvent theEvent) { }
	}
}
