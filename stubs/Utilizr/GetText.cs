// Stands in for the maker's translation helper: no catalogues are shipped, so each msgid is its own text.
using System;

namespace GetText
{
    public static class L
    {
        public static event EventHandler LocaleChanged;

        public static string _(string msgid)
        {
            return msgid;
        }

        public static string _(string format, params object[] args)
        {
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        public static string _p(string singular, string plural, int n, params object[] args)
        {
            return _(n == 1 ? singular : plural, args);
        }
    }
}
