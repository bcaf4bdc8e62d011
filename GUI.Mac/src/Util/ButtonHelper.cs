/*
 * Turns an NSButton into a rounded, layer-backed pill: fill colour on the layer, corner radius of
 * half the height, and a centred attributed title in the button's own font. The two-argument
 * overload applies green fill and white text.
 */
using AppKit;
using Foundation;
using VPNShared;

namespace Util
{
	public static class ButtonHelper
	{
		public static void CreateDefaultAppButton(NSButton button, string text)
		{
			CreateDefaultAppButton(button, ColorHelper.GREEN_COLOR, text, NSColor.White);
		}

		public static void CreateDefaultAppButton(NSButton button, NSColor buttonColour, string text, NSColor textColour)
		{
			button.FocusRingType = NSFocusRingType.None;
			// The button must be layer-backed before its Layer is used on the next line.
			button.WantsLayer = true;
			button.Layer.BackgroundColor = buttonColour.CGColor;
			// Computed from the frame at call time: a 40-point-high button gets radius 20 and
			// fully round ends; later resizing does not update it.
			button.Layer.CornerRadius = button.Frame.Height / 2;

			button.AttributedTitle = ButtonTitleWithString(text, textColour, button.Font);
		}

		public static NSAttributedString ButtonTitleWithString(string title, NSColor titleColour, NSFont font)
		{
			NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle ();
			paragraphStyle.Alignment = NSTextAlignment.Center;
			NSStringAttributes strAttributes = new NSStringAttributes () { 
				Font = font,
				ForegroundColor = titleColour,
				ParagraphStyle = paragraphStyle
			};

			return new NSAttributedString(title, strAttributes);	
		}
	}
}
