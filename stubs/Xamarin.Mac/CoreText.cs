// Stand-in for Xamarin.Mac's CoreText font and string attributes: values only.
using Foundation;

namespace CoreText
{
	public class CTFont : NSObject
	{
		public CTFont(string name, nfloat size) { FamilyName = name; Size = size; }
		public string FamilyName { get; }
		public nfloat Size { get; }
	}

	public class CTStringAttributes
	{
		public CTFont Font { get; set; }
	}
}
