// Stand-in for Xamarin.Mac's AppKit images, colours, fonts, cursors, events, text attributes and enums.
// Values only: nothing is drawn; images are read from the app bundle's Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSImage : NSObject
	{
		// reads the pixel size from the PNG header (IHDR width and height, big-endian)
		public NSImage(string fileName)
		{
			// Only the 24-byte PNG header is read, to get the pixel size, and any other format
			// throws. AppKit's constructor loads the image data itself, in any format it supports.
			var header = new byte[24];
			using (var file = File.OpenRead(fileName))
				file.ReadExactly(header, 0, 24);
			if (header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
				throw new InvalidDataException(fileName + " is not a PNG file");
			Size = new CGSize(BigEndian(header, 16), BigEndian(header, 20));
			Name = Path.GetFileNameWithoutExtension(fileName);
		}

		static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

		// <ResourcePath>/<name>.png, or null when there is none
		public static NSImage ImageNamed(string name)
		{
			// Only <name>.png directly in ResourcePath is looked up, and each call builds a new
			// image. AppKit's ImageNamed also finds cached, system and other-format images and
			// gives back the same cached object for a name.
			if (string.IsNullOrEmpty(name))
				return null;
			var path = Path.Combine(NSBundle.MainBundle.ResourcePath, name.EndsWith(".png") ? name : name + ".png");
			return File.Exists(path) ? new NSImage(path) { Name = name } : null;
		}

		public string Name { get; set; }
		public CGSize Size { get; set; }

		public void LockFocus() { }
		public void UnlockFocus() { }

		public override string ToString() => Name ?? "image";
	}

	public class NSColor : NSObject
	{
		NSColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			RedComponent = red; GreenComponent = green; BlueComponent = blue; AlphaComponent = alpha;
		}

		public nfloat RedComponent { get; }
		public nfloat GreenComponent { get; }
		public nfloat BlueComponent { get; }
		public nfloat AlphaComponent { get; }

		public static NSColor FromRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
		public static NSColor FromRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);
		public static NSColor FromRgba(int red, int green, int blue, int alpha) => new NSColor(red / 255.0, green / 255.0, blue / 255.0, alpha / 255.0);
		public static NSColor FromDeviceWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha);

		public static NSColor Clear => new NSColor(0, 0, 0, 0);
		public static NSColor White => new NSColor(1, 1, 1, 1);

		public CGColor CGColor => new CGColor(RedComponent, GreenComponent, BlueComponent, AlphaComponent);

		public void Set() { }
		public void SetFill() { }

	}

	public class NSFont : NSObject
	{
		NSFont(string name, nfloat size) { FontName = name; PointSize = size; }

		public string FontName { get; }
		public nfloat PointSize { get; }

		public static nfloat SystemFontSize => 13;
		public static NSFont SystemFontOfSize(nfloat size) => new NSFont(".AppleSystemUIFont", size);
		public static NSFont BoldSystemFontOfSize(nfloat size) => new NSFont(".AppleSystemUIFontBold", size);
		/// <summary>
		/// Every name gives a font here, including one that is not installed. AppKit's FromFontName
		/// returns null when no font has that name.
		/// </summary>
		public static NSFont FromFontName(string name, nfloat size) => new NSFont(name, size);
	}

	public class NSShadow : NSObject
	{
		public NSColor ShadowColor { get; set; }
		public CGSize ShadowOffset { get; set; }
		public nfloat ShadowBlurRadius { get; set; }
	}

	public class NSCursor : NSObject
	{
		public static NSCursor PointingHandCursor { get; } = new NSCursor();
		public void Set() { }
	}

	public class NSEvent : NSObject
	{
		// made by the console for a click on `target`
		internal NSEvent(NSEventType type, nint clickCount, NSView target)
		{
			Type = type; ClickCount = clickCount; Target = target;
		}

		internal NSView Target { get; }
		public NSEventType Type { get; }
		public nint ClickCount { get; }
	}

	public class NSParagraphStyle : NSObject
	{
		public NSTextAlignment Alignment { get; set; }
	}

	public class NSMutableParagraphStyle : NSParagraphStyle
	{
	}

	public class NSStringAttributes
	{
		public NSFont Font { get; set; }
		public NSColor ForegroundColor { get; set; }
		public NSParagraphStyle ParagraphStyle { get; set; }
	}

	[Flags]
	public enum NSWindowStyle : ulong
	{
		Borderless = 0, Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8, FullSizeContentView = 1 << 15
	}

	public enum NSWindowTitleVisibility : long { Visible = 0, Hidden = 1 }

	public enum NSWindowButton : ulong { CloseButton, MiniaturizeButton, ZoomButton, ToolbarButton, DocumentIconButton }

	public enum NSBackingStore : ulong { Retained = 0, Nonretained = 1, Buffered = 2 }

	[Flags]
	public enum NSViewResizingMask : ulong
	{
		NotSizable = 0, MinXMargin = 1, WidthSizable = 2, MaxXMargin = 4, MinYMargin = 8, HeightSizable = 16, MaxYMargin = 32
	}

	public enum NSWindowOrderingMode : long { Below = -1, Out = 0, Above = 1 }

	public enum NSFocusRingType : ulong { Default = 0, None = 1, Exterior = 2 }

	public enum NSTextAlignment : ulong { Left = 0, Right = 1, Center = 2, Justified = 3, Natural = 4 }

	public enum NSEventType : ulong
	{
		LeftMouseDown = 1, LeftMouseUp = 2, RightMouseDown = 3, RightMouseUp = 4, MouseEntered = 8, MouseExited = 9
	}

	public enum NSCompositingOperation : ulong { Clear = 0, Copy = 1, SourceOver = 2, SourceIn = 3, SourceOut = 4, SourceAtop = 5 }

	public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }

	public enum NSButtonType : ulong { MomentaryLightButton = 0, PushOnPushOff = 1, Switch = 3, Radio = 4, MomentaryPushIn = 7 }

	[Flags]
	public enum NSTrackingAreaOptions : ulong
	{
		MouseEnteredAndExited = 1, MouseMoved = 2, CursorUpdate = 4, ActiveWhenFirstResponder = 0x10, ActiveInKeyWindow = 0x20,
		ActiveInActiveApp = 0x40, ActiveAlways = 0x80, AssumeInside = 0x100, InVisibleRect = 0x200, EnabledDuringMouseDrag = 0x400
	}

	public enum NSAlertButtonReturn : long { First = 1000, Second = 1001, Third = 1002 }
}
