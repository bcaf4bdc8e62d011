using AppKit;
namespace Util
{
    public static class ColorHelper
    {
        public static readonly NSColor GREEN_COLOR = NSColorExtensions.FromHex(NSColor.Clear, "#23cb7e", 1f);
        public static readonly NSColor AMBER_COLOR = NSColorExtensions.FromHex(NSColor.Clear, "#fd992d", 1f);
        public static readonly NSColor RED_COLOR = NSColorExtensions.FromHex(NSColor.Clear, "#ed5565", 1f);
        public static readonly NSColor BLUE_COLOR = NSColorExtensions.FromHex(NSColor.Clear, "#369AF5", 1f);
    }
}
