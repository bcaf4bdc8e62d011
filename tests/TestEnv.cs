using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	// One fresh HOME for the whole run: the app keeps its data, logs and updates under it.
	static class TestEnv
	{
		[ModuleInitializer]
		internal static void Init()
		{
			var home = Path.Combine(Path.GetTempPath(), "vpn-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(home);
			Environment.SetEnvironmentVariable("HOME", home);
		}
	}
}
