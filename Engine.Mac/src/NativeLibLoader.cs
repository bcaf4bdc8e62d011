using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Engine.Mac
{
    public static class NativeLibLoader
    {
        /// <summary>
        /// Loads native library files we need for this application. Currently we only need libVPNNative which handles connection operations.
        /// The issue is bindings resource is enabled which means we need to manually load the native library. Previously we tried just disabling
        /// bindings resource, but we get PInvoke exceptions when loading native library (odd because program previously worked before this version).
        /// </summary>
        /// <see cref="https://bugzilla.xamarin.com/show_bug.cgi?id=19381"/>
        public static void LoadLibs(params string[] additionalLibNames)
        {
            var libsToLoad = new List<string>();

            // add required library files for app to run
            string dir = GetResourceDir();
            libsToLoad.Add(Path.Combine(dir, "libVPNNative.dylib"));

            // add any additional required libraries
            libsToLoad.AddRange(additionalLibNames);

            foreach (var lib in libsToLoad)
            {
                var n = ObjCRuntime.Dlfcn.dlopen(lib, 0);
                if (n == System.IntPtr.Zero)
                {
                    // this will throw System.EntryPointNotFoundException when we p/invoke a function defined in this library
                    throw new DllNotFoundException(String.Format("Whoaa, could not load dylib \"{0}\"", lib));
                }
            }
        }

        /// <summary>
        /// Returns the directory of the library where this function is being executed. Won't work if called from code embedded
        /// in another executable (which will not have been loaded from its folder).
        /// </summary>
        public static string GetCurrentExecutingDirectory()
        {
            string path = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// Returns the relative directory where our resources should exist, accounting for the difference between MonoMac app 
        /// relative paths and .net assembly.
        /// </summary>
        public static string GetResourceDir()
        {
            return "../Resources";
        }
    }
}
