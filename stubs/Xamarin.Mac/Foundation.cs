// Stand-in for Xamarin.Mac's Foundation framework: only the members that the project calls.
// Nothing Apple runs here; objects keep their state in plain .NET fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Foundation
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute() { }
		public RegisterAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string selector) { Selector = selector; }
		public string Selector { get; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public sealed class OutletAttribute : Attribute
	{
		public OutletAttribute() { }
		/// <summary>
		/// The name is dropped here, where Xamarin's attribute keeps it as Name.
		/// </summary>
		public OutletAttribute(string name) { }
	}

	public class NSCoder : NSObject
	{
	}

	public class NSObject : IDisposable
	{
		public NSObject() { }
		public NSObject(IntPtr handle) { Handle = handle; }

		public IntPtr Handle { get; protected set; }

		public virtual string Description => ToString();

		// the name of the nib outlet this object was connected to, if any (shown by the console's `show`)
		internal string OutletName;

		public virtual void AwakeFromNib() { }

		/// <summary>
		/// Shallow-clones any object, where Xamarin sends the copy message, which fails for a class
		/// that does not implement NSCopying.
		/// </summary>
		public virtual NSObject Copy() => (NSObject)MemberwiseClone();

		public void InvokeOnMainThread(Action action) => MainLoop.Invoke(action, true);

		/// <summary>
		/// On the main thread, or while no loop runs, the action runs at once before this returns,
		/// where Xamarin always queues it for a later turn of the main run loop.
		/// </summary>
		public void BeginInvokeOnMainThread(Action action) => MainLoop.Invoke(action, false);

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases nothing, as no native object stands behind the handle, where Xamarin's Dispose
		/// releases the Objective-C object.
		/// </summary>
		protected virtual void Dispose(bool disposing) { }
	}

	// The one main thread: NSApplication.Main runs Run(); with no loop running, work runs at once on the caller's thread.
	// An exception in work on the loop ends the app, as in Cocoa.
	static class MainLoop
	{
		static readonly Queue<Action> work = new Queue<Action>();
		static Thread thread;
		static bool stopping;

		public static bool Running => thread != null;
		public static bool IsMainThread => thread == null || Thread.CurrentThread == thread;

		public static void Invoke(Action action, bool wait)
		{
			if (action == null)
				return;
			if (IsMainThread)
			{
				action();
				return;
			}
			if (!wait)
			{
				Post(action);
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try { action(); }
					catch (Exception ex) { error = ex; }
					finally { done.Set(); }
				});
				done.Wait();
			}
			if (error != null)
				throw new AggregateException(error);
		}

		public static void Post(Action action)
		{
			lock (work)
			{
				work.Enqueue(action);
				Monitor.Pulse(work);
			}
		}

		public static void Stop() => Post(() => stopping = true);

		public static void Run(Action start)
		{
			thread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(new MainLoopContext());
			Post(start);
			while (!stopping)
			{
				Action next;
				lock (work)
				{
					while (work.Count == 0)
						Monitor.Wait(work);
					next = work.Dequeue();
				}
				next();
			}
			thread = null;
		}

		sealed class MainLoopContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state), true);
			public override SynchronizationContext CreateCopy() => this;
		}
	}

	public class NSNotification : NSObject
	{
		public NSNotification(NSObject sender) { Object = sender; }
		public NSObject Object { get; }
	}

	public class NSDictionary : NSObject
	{
	}

	// the process runs as on the oldest macOS that .NET for macOS supports (12.0)
	public class NSProcessInfo : NSObject
	{
		public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();
		public NSOperatingSystemVersion OperatingSystemVersion => new NSOperatingSystemVersion(12, 0, 0);
		public bool IsOperatingSystemAtLeastVersion(NSOperatingSystemVersion version) =>
			(OperatingSystemVersion.Major, OperatingSystemVersion.Minor, OperatingSystemVersion.PatchVersion).CompareTo((version.Major, version.Minor, version.PatchVersion)) >= 0;
	}

	public struct NSOperatingSystemVersion
	{
		public nint Major, Minor, PatchVersion;
		public NSOperatingSystemVersion(nint major, nint minor, nint patchVersion) { Major = major; Minor = minor; PatchVersion = patchVersion; }
	}

	public class NSString : NSObject
	{
		readonly string value;

		public NSString(string value) { this.value = value; }

		public static implicit operator string(NSString s) => s?.value;
		public static explicit operator NSString(string s) => s == null ? null : new NSString(s);

		public override string ToString() => value;
	}

	public class NSNumber : NSObject
	{
		public NSNumber(double value) { DoubleValue = value; }
		public double DoubleValue { get; }
		public float FloatValue => (float)DoubleValue;
		public static NSNumber FromDouble(double value) => new NSNumber(value);
		public static NSNumber FromFloat(float value) => new NSNumber(value);
	}

	public struct NSRange
	{
		public nint Location;
		public nint Length;
		public NSRange(nint location, nint length) { Location = location; Length = length; }
	}

	public class NSAttributedString : NSObject
	{
		protected readonly List<(NSRange Range, object Attributes)> attributes = new List<(NSRange, object)>();

		public NSAttributedString(string text) { Value = text ?? string.Empty; }
		public NSAttributedString(string text, AppKit.NSStringAttributes attributes) : this(text)
		{
			if (attributes != null)
				this.attributes.Add((new NSRange(0, Value.Length), attributes));
		}

		public string Value { get; protected set; }
		public nint Length => Value.Length;

		// the attributes (NSStringAttributes or CTStringAttributes) laid on each range, in the order they were added
		public IReadOnlyList<(NSRange Range, object Attributes)> Attributes => attributes;

		public override string ToString() => Value;
	}

	public class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString(string text) : base(text) { }

		public void AddAttributes(CoreText.CTStringAttributes attrs, NSRange range) => attributes.Add((range, attrs));
		public void AddAttributes(AppKit.NSStringAttributes attrs, NSRange range) => attributes.Add((range, attrs));
	}

	public class NSBundle : NSObject
	{
		public static NSBundle MainBundle { get; } = new NSBundle();

		// <AppDirectory>../Resources, AppDirectory being env APP_DIRECTORY or the running exe's folder; read on each access
		public string ResourcePath
		{
			get
			{
				var app = Environment.GetEnvironmentVariable("APP_DIRECTORY");
				if (string.IsNullOrEmpty(app))
					app = AppContext.BaseDirectory;
				return Path.GetFullPath(Path.Combine(app, "..", "Resources"));
			}
		}
	}

	public class NSTimer : NSObject
	{
		// scheduled timers live until invalidated, as the run loop keeps them
		static readonly HashSet<NSTimer> scheduled = new HashSet<NSTimer>();
		Timer timer;
		readonly Action<NSTimer> action;
		readonly bool repeats;

		NSTimer(TimeSpan interval, bool repeats, Action<NSTimer> action)
		{
			this.action = action;
			this.repeats = repeats;
			lock (scheduled)
				scheduled.Add(this);
			var period = repeats ? interval : Timeout.InfiniteTimeSpan;
			timer = new Timer(_ => Fire(), null, Timeout.Infinite, Timeout.Infinite);
			timer.Change(interval, period);
		}

		// fires on the main loop when one runs, else at once on a pool thread
		void Fire()
		{
			if (!IsValid)
				return;
			if (MainLoop.Running)
				MainLoop.Post(() => { if (IsValid) Run(); });
			else
				Run();
		}

		void Run()
		{
			if (!repeats)
				Invalidate();
			action(this);
		}

		public bool IsValid => timer != null;

		public static NSTimer CreateRepeatingScheduledTimer(TimeSpan interval, Action<NSTimer> action) => new NSTimer(interval, true, action);
		public static NSTimer CreateScheduledTimer(TimeSpan interval, Action<NSTimer> action) => new NSTimer(interval, false, action);

		public void Invalidate()
		{
			timer?.Dispose();
			timer = null;
			lock (scheduled)
				scheduled.Remove(this);
		}
	}
}
