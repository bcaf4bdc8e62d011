// Stand-in for Foundation's NSDate: a point in time counted in seconds from the Cocoa reference
// date (2001-01-01 UTC), convertible to and from DateTime like Xamarin's NSDate.
using System;

namespace Foundation
{
	public class NSDate : NSObject
	{
		static readonly DateTime referenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		NSDate(double secondsSinceReferenceDate)
		{
			SecondsSinceReferenceDate = secondsSinceReferenceDate;
		}

		public double SecondsSinceReferenceDate { get; }

		public static NSDate Now => (NSDate)DateTime.UtcNow;

		public static NSDate FromTimeIntervalSinceReferenceDate(double seconds) => new NSDate(seconds);

		// Like Xamarin: the DateTime is UTC; an unspecified kind is taken as local time.
		public static explicit operator DateTime(NSDate date) => referenceDate.AddSeconds(date.SecondsSinceReferenceDate);

		public static explicit operator NSDate(DateTime dateTime) => new NSDate((dateTime.ToUniversalTime() - referenceDate).TotalSeconds);

		public override string ToString() => ((DateTime)this).ToString("yyyy-MM-dd HH:mm:ss +0000");
	}
}
