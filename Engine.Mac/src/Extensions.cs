using System;
using Foundation;

namespace Engine.Mac.Extensions
{
    public static class NSExtensions
    {
        /// <summary>
        /// The error as an exception carrying its localized description; null when there is no error.
        /// </summary>
        public static Exception ToException(this NSError error)
        {
            return error == null ? null : new Exception(error.LocalizedDescription);
        }

        /// <summary>
        /// The date in UTC, or in local time when utc is false.
        /// </summary>
        public static DateTime ToDateTime(this NSDate date, bool utc)
        {
            var dateTime = (DateTime)date;
            return utc ? dateTime : dateTime.ToLocalTime();
        }
    }
}
