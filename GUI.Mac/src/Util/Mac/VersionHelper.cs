/*
 * Reports whether the running macOS is version 10.10 or later.
 */
using Foundation;

namespace Util.Mac
{
	public static class VersionHelper
	{
		public static bool IsYosemiteOrHigher()
		{
			return NSProcessInfo.ProcessInfo.IsOperatingSystemAtLeastVersion(new NSOperatingSystemVersion(10, 10, 0));
		}
	}
}
