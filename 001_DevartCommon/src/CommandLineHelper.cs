/*
 * Parses dates from command-line text and wraps paths, URLs and parameters in quotes when their
 * characters call for it.
 */
using System;
using System.Text;

namespace Devart.Common {
    public static class CommandLineHelper {
        /// <summary>
        /// Tries the current culture, then the invariant culture. If both fail, including for null,
        /// it returns DateTime.MinValue, which callers must treat as no date.
        /// </summary>
        public static DateTime ParseDateTime(string str) {
            DateTime result;
            if (!DateTime.TryParse(str, out result)) {                
                if (!DateTime.TryParse(str, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out result)) {
                    result = DateTime.MinValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Null or empty gives a pair of quote characters. Any whitespace, '@' or '#' wraps the
        /// whole path in quotes; embedded quotes are not escaped.
        /// </summary>
        public static string GetQuotedPath(string path) {
            if (String.IsNullOrEmpty(path)) {
                return "\"\"";
            }
            foreach (char c in path) {
                if (Char.IsWhiteSpace(c) || c == '@' || c == '#') {
                    return "\"" + path + "\"";
                }
            }
            return path;
        }

        public static string GetQuotedURL(string host, string relativeFilePath) {
            StringBuilder sb = new StringBuilder();
            sb.Append(host);
            if (sb.Length > 0 && sb[sb.Length - 1] == '/') {
                sb.Length--;
            }
            if (!String.IsNullOrEmpty(relativeFilePath)) {
                relativeFilePath = relativeFilePath.Replace('\\', '/');
                if (relativeFilePath[0] != '/') {
                    sb.Append('/');
                }
                sb.Append(relativeFilePath);
            }
            return GetQuotedPath(sb.ToString());
        }



        public static string GetQuotedParam(string param) {
            return GetQuotedParam(param, int.MaxValue, false);
        }

        public static string GetQuotedParam(string param, bool alwaysQuote) {
            return GetQuotedParam(param, int.MaxValue, alwaysQuote);
        }

        public static string GetQuotedParam(string param, int maxLength) {
            return GetQuotedParam(param, maxLength, false);
        }

        /// <summary>
        /// Truncates before escaping, so the result can be longer than maxLength. When quoting,
        /// backslashes are doubled and quotes get a backslash. Example: C:\my dir becomes "C:\\my
        /// dir", while C:\dir is returned as is.
        /// </summary>
        public static string GetQuotedParam(string param, int maxLength, bool alwaysQuote) {
            if (String.IsNullOrEmpty(param)) {
                return "\"\"";
            }
            if (param.Length > maxLength) {
                param = param.Substring(0, maxLength);
            }
            bool hasQuotes = param.IndexOf('"') >= 0;
            // This flag marks that the value must be quoted: alwaysQuote, an embedded quote, or
            // whitespace found below.
            bool hasWhiteSpace = alwaysQuote || hasQuotes;
            if (!hasWhiteSpace) {
                foreach (char c in param) {
                    if (Char.IsWhiteSpace(c)) {
                        hasWhiteSpace = true;
                        break;
                    }
                }
            }
            if (hasWhiteSpace) {
                param = param.Replace("\\", "\\\\");
                if (hasQuotes) {
                    param = param.Replace("\"", "\\\"");
                }
                param = "\"" + param + "\"";
            }
            return param;
        }
    }
}
