// Stand-in for Xamarin.Mac's AppKit application, windows, controllers and alerts: windows are shown and closed
// as state (a line on standard output each), controllers load their nibs, NSApplication.Main runs the main loop.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSApplication : NSResponder
	{
		readonly List<NSWindow> windows = new List<NSWindow>();

		public static NSApplication SharedApplication { get; } = new NSApplication();

		// as Xamarin.Mac's launcher does, the app starts in its code folder (beside Resources), wherever it was started from
		public static void Init() => System.IO.Directory.SetCurrentDirectory(Environment.GetEnvironmentVariable("APP_DIRECTORY") ?? AppContext.BaseDirectory);

		// runs the main loop on this thread: DidFinishLaunching first, then InvokeOnMainThread work, timers and
		// the console's commands from standard input, until Terminate
		public static void Main(string[] args)
		{
			MainLoop.Run(() =>
			{
				StandInConsole.Start();
				SharedApplication.Delegate?.DidFinishLaunching(new NSNotification(SharedApplication));
			});
		}

		public NSApplicationDelegate Delegate { get; set; }
		public NSWindow KeyWindow { get; private set; }
		public NSWindow[] Windows => windows.ToArray();

		public void ActivateIgnoringOtherApps(bool flag) { }

		public void Terminate(NSObject sender)
		{
			Delegate?.WillTerminate(new NSNotification(this));
			Console.Out.Flush();
			// Outside the main loop the call returns after WillTerminate. AppKit's Terminate first
			// asks the delegate whether to quit, and when it does quit it never returns.
			if (MainLoop.Running)
				Environment.Exit(0);
		}

		internal void Shown(NSWindow window)
		{
			windows.Remove(window);
			windows.Add(window);
		}

		internal void MakeKey(NSWindow window)
		{
			if (KeyWindow == window)
				return;
			var old = KeyWindow;
			KeyWindow = window;
			old?.RaiseDidResignKey();
			window?.RaiseDidBecomeKey();
		}

		// a window hidden, closed or minimised: the front-most other window becomes key
		internal void Hidden(NSWindow window, bool closed)
		{
			if (closed)
				windows.Remove(window);
			if (KeyWindow == window)
				MakeKey(windows.LastOrDefault(w => w != window && w.IsVisible && !w.IsMiniaturized));
			if (closed && !windows.Any(w => w.IsVisible) && Delegate != null && Delegate.ApplicationShouldTerminateAfterLastWindowClosed(this))
				Terminate(this);
		}
	}

	public class NSApplicationDelegate : NSObject
	{
		public virtual void DidFinishLaunching(NSNotification notification) { }
		public virtual void WillTerminate(NSNotification notification) { }
		public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => true;
		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
	}

	[Register("NSWindow")]
	public class NSWindow : NSResponder
	{
		NSView contentView;
		readonly Dictionary<NSWindowButton, NSButton> buttons = new Dictionary<NSWindowButton, NSButton>();

		public NSWindow() { }
		public NSWindow(IntPtr handle) : base(handle) { }
		public NSWindow(NSCoder coder) { }
		public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
		{
			// The content rectangle is taken as the whole frame. In AppKit a titled window's frame
			// is taller than its content rectangle by the title bar.
			Frame = contentRect;
			StyleMask = aStyle;
		}

		public virtual string Title { get; set; } = string.Empty;
		public virtual NSWindowStyle StyleMask { get; set; }
		public virtual bool TitlebarAppearsTransparent { get; set; }
		public virtual NSWindowTitleVisibility TitleVisibility { get; set; }
		public virtual bool MovableByWindowBackground { get; set; }
		public virtual bool ReleasedWhenClosed { get; set; } = true;
		public CGRect Frame { get; private set; }

		public virtual NSView ContentView
		{
			get
			{
				if (contentView == null)
					ContentView = new NSView(new CGRect(0, 0, Frame.Width, Frame.Height));
				return contentView;
			}
			set
			{
				if (contentView != null)
					contentView.window = null;
				contentView = value;
				if (value != null)
				{
					value.RemoveFromSuperview();
					value.window = this;
				}
			}
		}

		public virtual NSViewController ContentViewController
		{
			get => contentViewController;
			set
			{
				contentViewController = value;
				ContentView = value?.View;
			}
		}
		NSViewController contentViewController;

		public NSWindowController WindowController { get; internal set; }
		public bool IsVisible { get; private set; }
		public bool IsMiniaturized { get; private set; }

		public event EventHandler DidBecomeKey;
		public event EventHandler DidResignKey;
		public event EventHandler DidMiniaturize;
		public event EventHandler DidDeminiaturize;
		public event EventHandler WillClose;

		internal void RaiseDidBecomeKey() => DidBecomeKey?.Invoke(this, EventArgs.Empty);
		internal void RaiseDidResignKey() => DidResignKey?.Invoke(this, EventArgs.Empty);

		internal string Name => string.IsNullOrEmpty(Title) ? GetType().Name : Title + " (" + GetType().Name + ")";

		public NSButton StandardWindowButton(NSWindowButton b)
		{
			// A button is made on demand for every kind. AppKit returns null for a button the
			// window's style does not include, such as a close button on a borderless window.
			if (!buttons.TryGetValue(b, out var button))
				buttons[b] = button = new NSButton();
			return button;
		}

		public void SetFrame(CGRect frameRect, bool display) => Frame = frameRect;

		public void OrderFront(NSObject sender)
		{
			if (IsMiniaturized)
				Deminiaturize(sender);
			if (IsVisible)
				return;
			IsVisible = true;
			NSApplication.SharedApplication.Shown(this);
			Console.WriteLine("window shown: " + Name);
		}

		public void MakeKeyAndOrderFront(NSObject sender)
		{
			OrderFront(sender);
			MakeKeyWindow();
		}

		public void MakeKeyWindow() => NSApplication.SharedApplication.MakeKey(this);

		public void OrderOut(NSObject sender)
		{
			if (!IsVisible)
				return;
			IsVisible = false;
			Console.WriteLine("window hidden: " + Name);
			NSApplication.SharedApplication.Hidden(this, false);
		}

		public virtual void Close()
		{
			if (!IsVisible && !IsMiniaturized)
				return;
			WillClose?.Invoke(this, EventArgs.Empty);
			IsVisible = false;
			IsMiniaturized = false;
			Console.WriteLine("window closed: " + Name);
			NSApplication.SharedApplication.Hidden(this, true);
		}

		public void Miniaturize(NSObject sender)
		{
			if (IsMiniaturized)
				return;
			IsMiniaturized = true;
			DidMiniaturize?.Invoke(this, EventArgs.Empty);
			NSApplication.SharedApplication.Hidden(this, false);
		}

		public void Deminiaturize(NSObject sender)
		{
			if (!IsMiniaturized)
				return;
			IsMiniaturized = false;
			DidDeminiaturize?.Invoke(this, EventArgs.Empty);
		}
	}

	public class NSWindowController : NSResponder
	{
		NSWindow window;
		bool loaded;

		public NSWindowController() { }
		public NSWindowController(IntPtr handle) : base(handle) { }
		public NSWindowController(NSCoder coder) { }
		public NSWindowController(string windowNibName) { WindowNibName = windowNibName; }
		public NSWindowController(NSWindow window) { Window = window; }

		public string WindowNibName { get; }

		// loads the window nib, this controller its File's Owner, the first time the window is asked for
		public NSWindow Window
		{
			get
			{
				if (window == null && !loaded && WindowNibName != null)
					LoadWindow();
				return window;
			}
			set
			{
				window = value;
				if (value != null)
					value.WindowController = this;
			}
		}

		public virtual void LoadWindow()
		{
			loaded = true;
			NibLoader.Load(WindowNibName, this);
			if (window == null)
				throw new InvalidOperationException("nib '" + WindowNibName + "' did not connect the 'window' outlet of " + GetType().Name);
			WindowDidLoad();
		}

		public virtual void WindowDidLoad() { }

		public virtual void ShowWindow(NSObject sender) => Window.MakeKeyAndOrderFront(sender);

		public virtual void Close() => window?.Close();
	}

	public class NSViewController : NSResponder
	{
		NSView view;
		bool loaded;

		public NSViewController() { }
		public NSViewController(IntPtr handle) : base(handle) { }
		public NSViewController(NSCoder coder) { }
		public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull)
		{
			NibName = nibNameOrNull;
			NibBundle = nibBundleOrNull;
		}

		public string NibName { get; }
		public NSBundle NibBundle { get; }

		// loads the nib, this controller its File's Owner, the first time the view is asked for
		public NSView View
		{
			get
			{
				if (view == null && !loaded)
				{
					loaded = true;
					LoadView();
					ViewDidLoad();
				}
				return view;
			}
			set => view = value;
		}

		// with no nib name, an empty view
		public virtual void LoadView()
		{
			if (NibName == null)
			{
				view = new NSView();
				return;
			}
			NibLoader.Load(NibName, this);
			if (view == null)
				throw new InvalidOperationException("nib '" + NibName + "' did not connect the 'view' outlet of " + GetType().Name);
		}

		public virtual void ViewDidLoad() { }
	}

	public class NSAlert : NSObject
	{
		readonly List<NSButton> buttons = new List<NSButton>();

		public string MessageText { get; set; } = string.Empty;
		public string InformativeText { get; set; } = string.Empty;

		public NSButton AddButton(string title)
		{
			var button = new NSButton { Title = title };
			buttons.Add(button);
			return button;
		}

		// prints the alert on one line and answers with its first button, as a user pressing Return would
		public nint RunModal()
		{
			if (buttons.Count == 0)
				AddButton("OK");
			var info = string.IsNullOrEmpty(InformativeText) ? "" : " | " + InformativeText;
			Console.WriteLine("alert: " + MessageText + info + " [" + string.Join(", ", buttons.Select(b => b.Title)) + "]");
			return (nint)NSAlertButtonReturn.First;
		}
	}
}
