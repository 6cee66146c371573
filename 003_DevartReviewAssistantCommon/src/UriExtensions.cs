/*
 * Extension methods that read a devartreview URI: the service name from the first path segment,
 * the command name from the last one, and the project, review and comment ids from the query
 * string. Every reader except GetParameters first checks the scheme and throws for null or for
 * another scheme. GetParameters upper-cases keys and keeps the first of duplicates, so lookups
 * through GetQueryStringParameter succeed only with upper-case keys; a missing or unparsable id
 * becomes 0.
 */
using System;
using System.Collections.Generic;

namespace Devart.ReviewAssistant.Common
{
	public static partial class UriExtensions
	{
		public static string CommandName(this Uri uri)
		{
			CheckServiceUri(uri);
			if (uri.Segments.Length > 1)
			{
				var result = uri.Segments[uri.Segments.Length - 1].TrimEnd('/');
				if (result == "/" || uri.Segments.Length > 2)
				{
					return result;
				}
			}

			return "/";
		}

		public static int CommentId(this Uri uri)
		{
			int commentId;
			var value = GetQueryStringParameter(uri, CommentIdKey);
			if (!int.TryParse(value, out commentId))
			{
				commentId = 0;
			}

			return commentId;
		}

		public static Dictionary<string, string> GetParameters(this Uri uri)
		{
			if (uri == null)
			{
				throw new ArgumentNullException("uri");
			}

			// Values keep their escaping; a pair such as "a=b=c", with more than one '=', gets an
			// empty value.
			var query = uri.Query.TrimStart('?');

			if (!string.IsNullOrEmpty(query))
			{
				var pairs = query.Split('&');
				var parameters = new Dictionary<string, string>();

				foreach (var pair in pairs)
				{
					var parts = pair.Split('=');
					var key = parts[0].ToUpperInvariant();
					if (!parameters.ContainsKey(key))
					{
						parameters.Add(key, parts.Length == 2 ? parts[1] : string.Empty);
					}
				}

				return parameters;
			}

			// No query gives null, not an empty dictionary, so callers must check for it.
			return null;
		}

		public static string Project(this Uri uri)
		{
			// UnescapeDataString decodes %xx sequences but leaves '+' as it is.
			return Uri.UnescapeDataString(GetQueryStringParameter(uri, ProjectKey));
		}

		public static int ReviewId(this Uri uri)
		{
			int reviewId;
			var value = GetQueryStringParameter(uri, ReviewIdKey);
			if (!int.TryParse(value, out reviewId))
			{
				reviewId = 0;
			}

			return reviewId;
		}

		public static string ServiceName(this Uri uri)
		{
			CheckServiceUri(uri);
			if (uri.Segments.Length >= 2)
			{
				var result = uri.Segments[1].TrimEnd('/');
				if (result != "/")
				{
					return result;
				}
			}

			return string.Empty;
		}

		private static void CheckServiceUri(Uri uri)
		{
			if (uri == null)
			{
				throw new ArgumentNullException("uri");
			}

			// The scheme is compared ignoring case.
			if (!uri.Scheme.Equals(ReviewUriParser.UriScheme, StringComparison.OrdinalIgnoreCase))
			{
				throw new UriFormatException("Unsupported Uri: ");
			}
		}

		private static string GetQueryStringParameter(Uri uri, string key)
		{
			CheckServiceUri(uri);
			var result = string.Empty;

			var parameters = GetParameters(uri);
			if ((parameters != null) && parameters.TryGetValue(key, out result))
			{
				return result;
			}

			return string.Empty;
		}
	}
}
