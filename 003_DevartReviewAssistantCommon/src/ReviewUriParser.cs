/*
 * Registers a URI parser for the devartreview scheme that rejects URIs whose path has fewer than
 * two segments.
 */
using System;

namespace Devart.ReviewAssistant.Common
{
	public class ReviewUriParser : GenericUriParser
	{
		public const string UriScheme = "devartreview";

		public const string Scheme = UriScheme;

		private ReviewUriParser()
			: base(GenericUriParserOptions.Default)
		{
		}

		public static void Register()
		{
			if (!UriParser.IsKnownScheme(UriScheme))
			{
				// The check avoids the exception UriParser.Register throws for a scheme already
				// known; 80 is the default port.
				UriParser.Register(new ReviewUriParser(), UriScheme, 80);
			}
		}

		protected override void InitializeAndValidate(Uri uri, out UriFormatException parsingError)
		{
			if (uri == null)
			{
				throw new ArgumentNullException("uri");
			}

			base.InitializeAndValidate(uri, out parsingError);

			if (uri.Segments.Length < 2)
			{
				parsingError = new UriFormatException("Invalid URI: The URI path is improperly formed");
			}
		}
	}
}
