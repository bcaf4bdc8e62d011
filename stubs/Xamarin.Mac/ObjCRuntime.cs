// Stand-in for Xamarin.Mac's ObjCRuntime: Dlfcn.dlopen "loads" a library file that exists and
// gives IntPtr.Zero when there is none; NativeAttribute marks enums sized like NSInteger.
using System;
using System.Collections.Generic;
using System.IO;

namespace ObjCRuntime
{
	public static class Dlfcn
	{
		static readonly Dictionary<string, IntPtr> loaded = new Dictionary<string, IntPtr>();

		public static IntPtr dlopen(string path, int mode)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return IntPtr.Zero;

			lock (loaded)
			{
				path = Path.GetFullPath(path);
				if (!loaded.TryGetValue(path, out var handle))
					loaded[path] = handle = new IntPtr(loaded.Count + 1);
				return handle;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Enum)]
	public sealed class NativeAttribute : Attribute
	{
	}
}
