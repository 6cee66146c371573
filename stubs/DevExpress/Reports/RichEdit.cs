// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 CodeReviewDetailsReport: RichEditDocumentServer Text/RtfText/Document.DefaultCharacterProperties
// FontName/FontSize/ForeColor, Document.DefaultParagraphProperties.Alignment = ParagraphAlignment.Justify, Dispose).
// The server turns plain text into a one-font RTF document; the report reads RTF back as text.
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    /// <summary>Holds a text document and gives it as RTF.</summary>
    public class RichEditDocumentServer : IDisposable
    {
        public RichEditDocumentServer()
        {
            Document = new Document();
        }

        /// <summary>The document's plain text.</summary>
        public string Text { get; set; }

        /// <summary>The document as RTF, in the default character and paragraph properties.</summary>
        public string RtfText
        {
            get { return RtfWriter.Build(Text, Document); }
        }

        public Document Document { get; private set; }

        public void Dispose()
        {
        }
    }

    internal static class RtfWriter
    {
        internal static string Build(string text, Document document)
        {
            var character = document.DefaultCharacterProperties;
            var paragraph = document.DefaultParagraphProperties;
            Color color = character.ForeColor ?? Color.Black;
            var sb = new StringBuilder();
            sb.Append(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0 ").Append(Escape(character.FontName ?? "Times New Roman")).Append(";}}");
            sb.AppendFormat(CultureInfo.InvariantCulture, @"{{\colortbl ;\red{0}\green{1}\blue{2};}}", color.R, color.G, color.B);
            sb.Append(@"\pard");
            switch (paragraph.Alignment ?? ParagraphAlignment.Left)
            {
                case ParagraphAlignment.Justify:
                    sb.Append(@"\qj");
                    break;
                default:
                    sb.Append(@"\ql");
                    break;
            }
            sb.AppendFormat(CultureInfo.InvariantCulture, @"\f0\fs{0}\cf1 ", (int)Math.Round((character.FontSize ?? 12f) * 2));
            sb.Append(Escape(text ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\\par\n"));
            sb.Append(@"\par}");
            return sb.ToString();
        }

        private static string Escape(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '\\' || c == '{' || c == '}')
                    sb.Append('\\').Append(c);
                else if (c > 127)
                    sb.Append(@"\u").Append(((short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    public enum ParagraphAlignment
    {
        Left,
        Justify
    }

    public class CharacterProperties
    {
        public string FontName { get; set; }

        public float? FontSize { get; set; }

        public Color? ForeColor { get; set; }
    }

    public class ParagraphProperties
    {
        public ParagraphAlignment? Alignment { get; set; }
    }

    /// <summary>A rich text document's defaults.</summary>
    public class Document
    {
        public Document()
        {
            DefaultCharacterProperties = new CharacterProperties();
            DefaultParagraphProperties = new ParagraphProperties();
        }

        public CharacterProperties DefaultCharacterProperties { get; private set; }

        public ParagraphProperties DefaultParagraphProperties { get; private set; }
    }
}

namespace DevExpress.XtraReports.UI
{
    /// <summary>Reads RTF back as plain text (text that isn't RTF is returned as it is).</summary>
    internal static class RtfText
    {
        private static readonly string[] SkippedGroups = { "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer" };

        internal static bool IsJustified(string rtf)
        {
            return rtf != null && rtf.StartsWith(@"{\rtf", StringComparison.Ordinal) && rtf.Contains(@"\qj");
        }

        internal static string ToPlainText(string rtf)
        {
            if (string.IsNullOrEmpty(rtf) || !rtf.StartsWith(@"{\rtf", StringComparison.Ordinal))
                return rtf;
            var sb = new StringBuilder();
            var skipDepth = new System.Collections.Generic.Stack<bool>();
            bool skipping = false;
            int skipChars = 0;
            var ansi = Encoding.GetEncoding(1252);
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i];
                if (c == '{')
                {
                    skipDepth.Push(skipping);
                    i++;
                    if (i + 1 < rtf.Length && rtf[i] == '\\' && rtf[i + 1] == '*')
                        skipping = true;
                    else if (i < rtf.Length && rtf[i] == '\\')
                    {
                        int end = i + 1;
                        while (end < rtf.Length && char.IsLetter(rtf[end]))
                            end++;
                        if (Array.IndexOf(SkippedGroups, rtf.Substring(i + 1, end - i - 1)) >= 0)
                            skipping = true;
                    }
                    continue;
                }
                if (c == '}')
                {
                    skipping = skipDepth.Count > 0 && skipDepth.Pop();
                    i++;
                    continue;
                }
                if (c == '\r' || c == '\n')
                {
                    i++;
                    continue;
                }
                if (c != '\\')
                {
                    if (skipChars > 0)
                        skipChars--;
                    else if (!skipping)
                        sb.Append(c);
                    i++;
                    continue;
                }
                // Control word or symbol.
                i++;
                if (i >= rtf.Length)
                    break;
                char next = rtf[i];
                if (next == '\\' || next == '{' || next == '}')
                {
                    if (!skipping)
                        sb.Append(next);
                    i++;
                    continue;
                }
                if (next == '\'')
                {
                    if (i + 2 < rtf.Length && !skipping)
                    {
                        byte code;
                        if (byte.TryParse(rtf.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                        {
                            if (skipChars > 0)
                                skipChars--;
                            else
                                sb.Append(ansi.GetString(new[] { code }));
                        }
                    }
                    i += 3;
                    continue;
                }
                if (!char.IsLetter(next))
                {
                    i++;
                    continue;
                }
                int start = i;
                while (i < rtf.Length && char.IsLetter(rtf[i]))
                    i++;
                string word = rtf.Substring(start, i - start);
                int numberStart = i;
                if (i < rtf.Length && (rtf[i] == '-' || char.IsDigit(rtf[i])))
                {
                    i++;
                    while (i < rtf.Length && char.IsDigit(rtf[i]))
                        i++;
                }
                string number = rtf.Substring(numberStart, i - numberStart);
                if (i < rtf.Length && rtf[i] == ' ')
                    i++;
                if (skipping)
                    continue;
                if (word == "par" || word == "line")
                    sb.Append('\n');
                else if (word == "tab")
                    sb.Append('\t');
                else if (word == "u" && number.Length > 0)
                {
                    int code = int.Parse(number, CultureInfo.InvariantCulture);
                    sb.Append((char)(code < 0 ? code + 65536 : code));
                    skipChars = 1;
                }
            }
            return sb.ToString().TrimEnd('\n');
        }
    }
}
