// Stand-in for Xamarin.Mac's CoreGraphics geometry types and its native-size float `nfloat`.
// Plain values: nothing is drawn.
using System;
using System.Globalization;

// Xamarin's native float; here always a double. It converts to and from double both ways, so the
// arithmetic of the callers (nfloat / 2, -nfloat, Math.Round(nfloat)) works through double.
public readonly struct nfloat : IEquatable<nfloat>
{
	readonly double value;
	public nfloat(double value) { this.value = value; }
	public static implicit operator nfloat(double value) => new nfloat(value);
	public static implicit operator double(nfloat value) => value.value;
	public static explicit operator float(nfloat value) => (float)value.value;
	public bool Equals(nfloat other) => value.Equals(other.value);
	public override bool Equals(object obj) => obj is nfloat other && Equals(other);
	public override int GetHashCode() => value.GetHashCode();
	/// <summary>
	/// Formats with the invariant culture, where Xamarin's nfloat follows the current culture, so a
	/// CGRect prints a dot as decimal separator everywhere.
	/// </summary>
	public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
}

namespace CoreGraphics
{
	public struct CGPoint
	{
		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public CGPoint(double x, double y) { X = x; Y = y; }
		public static readonly CGPoint Empty = new CGPoint(0, 0);
	}

	public struct CGSize
	{
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }
		public CGSize(double width, double height) { Width = width; Height = height; }
		public static readonly CGSize Empty = new CGSize(0, 0);
	}

	public struct CGRect
	{
		public CGRect(double x, double y, double width, double height)
		{
			X = x; Y = y; Width = width; Height = height;
		}
		public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height) { }

		public static readonly CGRect Empty = new CGRect(0, 0, 0, 0);

		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }

		public CGPoint Location
		{
			get => new CGPoint(X, Y);
			set { X = value.X; Y = value.Y; }
		}
		public CGSize Size
		{
			get => new CGSize(Width, Height);
			set { Width = value.Width; Height = value.Height; }
		}

		public nfloat Bottom => Y + Height;

		public nfloat GetMidX() => X + Width / 2;
		public nfloat GetMidY() => Y + Height / 2;

		public CGRect Inset(nfloat dx, nfloat dy) => new CGRect(X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy);

		public void Offset(nfloat dx, nfloat dy)
		{
			X += dx;
			Y += dy;
		}

		public static bool operator ==(CGRect a, CGRect b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
		public static bool operator !=(CGRect a, CGRect b) => !(a == b);
		public override bool Equals(object obj) => obj is CGRect r && r == this;
		public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
		public override string ToString() => $"{{X={X}, Y={Y}, Width={Width}, Height={Height}}}";
	}

	public class CGColor
	{
		public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			Components = new nfloat[] { red, green, blue, alpha };
		}
		public nfloat[] Components { get; }
		public nfloat Alpha => Components[3];
	}
}
