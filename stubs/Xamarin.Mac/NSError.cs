// Stand-in for Foundation's NSError: an error with a domain, a code and user info that carries its
// localized description, as the native helper hands it to its callbacks.
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public class NSError : NSObject
	{
		public const string LocalizedDescriptionKey = "NSLocalizedDescription";

		public NSError(string domain, long code, IDictionary<string, string> userInfo = null)
		{
			Domain = domain;
			Code = code;
			UserInfo = new Dictionary<string, string>(userInfo ?? new Dictionary<string, string>());
		}

		public string Domain { get; }

		public long Code { get; }

		public IReadOnlyDictionary<string, string> UserInfo { get; }

		public string LocalizedDescription => UserInfo.TryGetValue(LocalizedDescriptionKey, out var text)
			? text
			: $"The operation couldn't be completed. ({Domain} error {Code}.)";

		public override string Description => $"Error Domain={Domain} Code={Code} \"{LocalizedDescription}\" UserInfo={{{string.Join(", ", UserInfo.Select(i => i.Key + "=" + i.Value))}}}";

		public override string ToString() => Description;
	}
}
