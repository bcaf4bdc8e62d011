/*
 * Holds four fixed state colours, parsed once from hex strings, that ConnectButton uses as its
 * layer background.
 */
using AppKit;
namespace Util
{
    public static class ColorHelper
    {
        public static readonly NSColor GREEN_COLOR = NSColor.Clear.FromHex("#23cb7e");
        public static readonly NSColor AMBER_COLOR = NSColor.Clear.FromHex("#fd992d");
        public static readonly NSColor RED_COLOR = NSColor.Clear.FromHex("#ed5565");
        public static readonly NSColor BLUE_COLOR = NSColor.Clear.FromHex("#369AF5");
    }
}
