// Stand-in for Xamarin.Mac's Foundation framework: only the members that the project calls.
// Nothing Apple runs here; objects keep their state in plain .NET fields.
using System;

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

		public virtual void AwakeFromNib() { }

		public virtual NSObject Copy() => (NSObject)MemberwiseClone();

		public void InvokeOnMainThread(Action action) => action();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) { }
	}

	public class NSString : NSObject
	{
		readonly string value;

		public NSString(string value) { this.value = value; }

		public static implicit operator string(NSString s) => s?.value;
		public static explicit operator NSString(string s) => s == null ? null : new NSString(s);

		public override string ToString() => value;
	}
}
