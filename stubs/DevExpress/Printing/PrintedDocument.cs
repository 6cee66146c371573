// Stand-in for DevExpress (not served by NuGet): the printed document that the stand-in grid link and report
// build, and the writers that turn it into HTML (XtraReport.ExportToHtml), a WPF FlowDocument (preview and
// printing) and PDF (export from the preview). Written for the callers in 007 (PrintableControlLink,
// XtraReport.CreateDocument/ExportToHtml, the preview models' Save/Export).
// Units are hundredths of an inch, as in the report layout.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WpfTextAlignment = System.Windows.TextAlignment;
using WpfBrush = System.Windows.Media.SolidColorBrush;
using WpfColor = System.Windows.Media.Color;
using WpfFontFamily = System.Windows.Media.FontFamily;

namespace DevExpress.XtraPrinting.Native
{
    internal enum PrintAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }

    /// <summary>A piece of text at a horizontal position of a line.</summary>
    internal sealed class PrintItem
    {
        internal PrintItem()
        {
            FontName = "Segoe UI";
            FontSize = 9.75f;
            ForeColor = Color.Black;
            BackColor = Color.Transparent;
            Wrap = true;
        }

        internal float X;
        internal float Width;
        internal float MinHeight;
        internal string Text;
        internal string FontName;
        internal float FontSize;
        internal bool Bold;
        internal bool Italic;
        internal Color ForeColor;
        internal Color BackColor;
        internal PrintAlignment Alignment;
        internal bool Wrap;
        internal float PaddingLeft;
        internal float PaddingRight;
        internal float PaddingTop;
        internal float PaddingBottom;
    }

    /// <summary>Items side by side; a line is as high as its highest item.</summary>
    internal sealed class PrintLine
    {
        internal PrintLine()
        {
            Items = new List<PrintItem>();
        }

        internal float TopGap;
        internal List<PrintItem> Items { get; private set; }
    }

    /// <summary>Lines one under another (a printed band or grid row).</summary>
    internal sealed class PrintBlock
    {
        internal PrintBlock()
        {
            Lines = new List<PrintLine>();
        }

        internal bool PageBreakBefore;
        internal float MinHeight;
        internal List<PrintLine> Lines { get; private set; }
    }

    internal sealed class PrintedDocument
    {
        internal PrintedDocument()
        {
            Blocks = new List<PrintBlock>();
            PageWidth = 827;
            PageHeight = 1169;
            MarginLeft = MarginRight = MarginTop = MarginBottom = 50;
        }

        internal string Title;
        internal float PageWidth;
        internal float PageHeight;
        internal float MarginLeft;
        internal float MarginRight;
        internal float MarginTop;
        internal float MarginBottom;
        internal List<PrintBlock> Blocks { get; private set; }

        internal float ContentWidth
        {
            get { return PageWidth - MarginLeft - MarginRight; }
        }
    }

    internal static class HtmlDocumentWriter
    {
        private const double PixelsPerUnit = 0.96;

        internal static void Write(PrintedDocument document, Stream stream)
        {
            var sb = new StringBuilder();
            sb.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(document.Title ?? string.Empty)).Append("</title>\n");
            sb.Append("<style>body{margin:0;padding:").Append(Px(document.MarginTop)).Append(' ').Append(Px(document.MarginRight)).Append(' ')
              .Append(Px(document.MarginBottom)).Append(' ').Append(Px(document.MarginLeft)).Append(";}")
              .Append(".l{display:flex;align-items:stretch;}.i{box-sizing:border-box;flex:none;overflow-wrap:break-word;}</style></head>\n<body><div style=\"width:")
              .Append(Px(document.ContentWidth)).Append("\">\n");
            foreach (var block in document.Blocks)
            {
                sb.Append("<div style=\"min-height:").Append(Px(block.MinHeight)).Append(block.PageBreakBefore ? ";page-break-before:always" : string.Empty).Append("\">\n");
                foreach (var line in block.Lines)
                {
                    sb.Append("<div class=\"l\" style=\"margin-top:").Append(Px(line.TopGap)).Append("\">");
                    float end = 0;
                    foreach (var item in line.Items.OrderBy(i => i.X))
                    {
                        sb.Append("<div class=\"i\" style=\"margin-left:").Append(Px(Math.Max(0, item.X - end)))
                          .Append(";width:").Append(Px(item.Width))
                          .Append(";min-height:").Append(Px(item.MinHeight))
                          .Append(";padding:").Append(Px(item.PaddingTop)).Append(' ').Append(Px(item.PaddingRight)).Append(' ').Append(Px(item.PaddingBottom)).Append(' ').Append(Px(item.PaddingLeft))
                          .Append(";font-family:'").Append(WebUtility.HtmlEncode(item.FontName)).Append("';font-size:").Append(item.FontSize.ToString("0.##", CultureInfo.InvariantCulture)).Append("pt")
                          .Append(item.Bold ? ";font-weight:bold" : string.Empty)
                          .Append(item.Italic ? ";font-style:italic" : string.Empty)
                          .Append(";color:").Append(Css(item.ForeColor))
                          .Append(item.BackColor.A == 0 ? string.Empty : ";background:" + Css(item.BackColor))
                          .Append(";text-align:").Append(item.Alignment.ToString().ToLowerInvariant())
                          .Append(";white-space:").Append(item.Wrap ? "pre-wrap" : "pre").Append("\">")
                          .Append(WebUtility.HtmlEncode(item.Text ?? string.Empty)).Append("</div>");
                        end = item.X + item.Width;
                    }
                    sb.Append("</div>\n");
                }
                sb.Append("</div>\n");
            }
            sb.Append("</div></body></html>\n");
            byte[] bytes = new UTF8Encoding(false).GetBytes(sb.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string Px(float units)
        {
            return (units * PixelsPerUnit).ToString("0.##", CultureInfo.InvariantCulture) + "px";
        }

        private static string Css(Color color)
        {
            return "#" + color.R.ToString("x2", CultureInfo.InvariantCulture) + color.G.ToString("x2", CultureInfo.InvariantCulture) + color.B.ToString("x2", CultureInfo.InvariantCulture);
        }
    }

    internal static class FlowDocumentWriter
    {
        private const double PixelsPerUnit = 0.96;

        internal static FlowDocument Create(PrintedDocument document)
        {
            var flow = new FlowDocument
            {
                PageWidth = document.PageWidth * PixelsPerUnit,
                PageHeight = document.PageHeight * PixelsPerUnit,
                PagePadding = new Thickness(document.MarginLeft * PixelsPerUnit, document.MarginTop * PixelsPerUnit, document.MarginRight * PixelsPerUnit, document.MarginBottom * PixelsPerUnit),
                ColumnWidth = double.PositiveInfinity
            };
            foreach (var block in document.Blocks)
            {
                var section = new Section { BreakPageBefore = block.PageBreakBefore };
                if (block.Lines.Count == 0)
                    section.Blocks.Add(new BlockUIContainer(new Border { Height = block.MinHeight * PixelsPerUnit }));
                foreach (var line in block.Lines)
                {
                    var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, line.TopGap * PixelsPerUnit, 0, 0) };
                    float end = 0;
                    foreach (var item in line.Items.OrderBy(i => i.X))
                    {
                        panel.Children.Add(new TextBlock
                        {
                            Text = item.Text ?? string.Empty,
                            Margin = new Thickness(Math.Max(0, item.X - end) * PixelsPerUnit, 0, 0, 0),
                            Width = item.Width * PixelsPerUnit,
                            MinHeight = item.MinHeight * PixelsPerUnit,
                            Padding = new Thickness(item.PaddingLeft * PixelsPerUnit, item.PaddingTop * PixelsPerUnit, item.PaddingRight * PixelsPerUnit, item.PaddingBottom * PixelsPerUnit),
                            FontFamily = new WpfFontFamily(item.FontName),
                            FontSize = item.FontSize * 96.0 / 72.0,
                            FontWeight = item.Bold ? FontWeights.Bold : FontWeights.Normal,
                            FontStyle = item.Italic ? FontStyles.Italic : FontStyles.Normal,
                            Foreground = new WpfBrush(WpfColor.FromArgb(item.ForeColor.A, item.ForeColor.R, item.ForeColor.G, item.ForeColor.B)),
                            Background = item.BackColor.A == 0 ? null : new WpfBrush(WpfColor.FromArgb(item.BackColor.A, item.BackColor.R, item.BackColor.G, item.BackColor.B)),
                            TextAlignment = item.Alignment == PrintAlignment.Right ? WpfTextAlignment.Right : item.Alignment == PrintAlignment.Center ? WpfTextAlignment.Center : item.Alignment == PrintAlignment.Justify ? WpfTextAlignment.Justify : WpfTextAlignment.Left,
                            TextWrapping = item.Wrap ? TextWrapping.Wrap : TextWrapping.NoWrap
                        });
                        end = item.X + item.Width;
                    }
                    section.Blocks.Add(new BlockUIContainer(panel));
                }
                flow.Blocks.Add(section);
            }
            return flow;
        }
    }

    /// <summary>Writes the document as PDF with the standard Helvetica fonts (text that WinAnsi can't encode prints as '?').</summary>
    internal static class PdfDocumentWriter
    {
        private const float PointsPerUnit = 0.72f;

        internal static void Write(PrintedDocument document, Stream stream)
        {
            float pageWidth = document.PageWidth * PointsPerUnit;
            float pageHeight = document.PageHeight * PointsPerUnit;
            float left = document.MarginLeft * PointsPerUnit;
            float top = pageHeight - document.MarginTop * PointsPerUnit;
            float bottom = document.MarginBottom * PointsPerUnit;

            var pages = new List<StringBuilder>();
            StringBuilder page = null;
            float y = top;
            bool pageEmpty = true;
            Action newPage = () =>
            {
                page = new StringBuilder();
                pages.Add(page);
                y = top;
                pageEmpty = true;
            };
            newPage();

            foreach (var block in document.Blocks)
            {
                if (block.PageBreakBefore && !pageEmpty)
                    newPage();
                if (block.Lines.Count == 0)
                {
                    y -= block.MinHeight * PointsPerUnit;
                    continue;
                }
                foreach (var line in block.Lines)
                {
                    var laidOut = line.Items.OrderBy(i => i.X).Select(i => new { Item = i, Lines = Wrap(i) }).ToList();
                    float height = line.TopGap * PointsPerUnit;
                    foreach (var entry in laidOut)
                    {
                        var item = entry.Item;
                        float itemHeight = (item.PaddingTop + item.PaddingBottom) * PointsPerUnit + entry.Lines.Count * item.FontSize * 1.2f;
                        height = Math.Max(height, line.TopGap * PointsPerUnit + Math.Max(itemHeight, item.MinHeight * PointsPerUnit));
                    }
                    if (y - height < bottom && !pageEmpty)
                        newPage();
                    float lineTop = y - line.TopGap * PointsPerUnit;
                    foreach (var entry in laidOut)
                    {
                        var item = entry.Item;
                        float x = left + item.X * PointsPerUnit;
                        float width = item.Width * PointsPerUnit;
                        if (item.BackColor.A != 0)
                            page.AppendFormat(CultureInfo.InvariantCulture, "{0:0.###} {1:0.###} {2:0.###} rg {3:0.##} {4:0.##} {5:0.##} {6:0.##} re f\n",
                                item.BackColor.R / 255f, item.BackColor.G / 255f, item.BackColor.B / 255f, x, y - height, width, height - line.TopGap * PointsPerUnit);
                        float baseline = lineTop - item.PaddingTop * PointsPerUnit - item.FontSize;
                        foreach (var text in entry.Lines)
                        {
                            float textWidth = Measure(text, item);
                            float inner = width - (item.PaddingLeft + item.PaddingRight) * PointsPerUnit;
                            float offset = item.Alignment == PrintAlignment.Right ? inner - textWidth : item.Alignment == PrintAlignment.Center ? (inner - textWidth) / 2 : 0;
                            page.AppendFormat(CultureInfo.InvariantCulture, "BT /{0} {1:0.##} Tf {2:0.###} {3:0.###} {4:0.###} rg {5:0.##} {6:0.##} Td (", item.Bold ? "F2" : "F1", item.FontSize,
                                item.ForeColor.R / 255f, item.ForeColor.G / 255f, item.ForeColor.B / 255f, x + item.PaddingLeft * PointsPerUnit + Math.Max(0, offset), baseline);
                            page.Append(Escape(text)).Append(") Tj ET\n");
                            baseline -= item.FontSize * 1.2f;
                        }
                    }
                    y -= height;
                    pageEmpty = false;
                }
            }

            var encoding = Encoding.GetEncoding(1252, new EncoderReplacementFallback("?"), DecoderFallback.ReplacementFallback);
            var offsets = new List<long>();
            var output = new MemoryStream();
            Action<string> write = text =>
            {
                byte[] bytes = encoding.GetBytes(text);
                output.Write(bytes, 0, bytes.Length);
            };
            Action<string> writeObject = body =>
            {
                offsets.Add(output.Position);
                write(offsets.Count.ToString(CultureInfo.InvariantCulture) + " 0 obj\n" + body + "\nendobj\n");
            };
            write("%PDF-1.4\n");
            int firstPage = 5;
            var kids = string.Join(" ", Enumerable.Range(0, pages.Count).Select(i => (firstPage + i * 2).ToString(CultureInfo.InvariantCulture) + " 0 R"));
            writeObject("<< /Type /Catalog /Pages 2 0 R >>");
            writeObject("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count.ToString(CultureInfo.InvariantCulture) + " >>");
            writeObject("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            writeObject("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < pages.Count; i++)
            {
                int contents = firstPage + i * 2 + 1;
                writeObject(string.Format(CultureInfo.InvariantCulture, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0:0.##} {1:0.##}] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {2} 0 R >>", pageWidth, pageHeight, contents));
                byte[] content = encoding.GetBytes(pages[i].ToString());
                offsets.Add(output.Position);
                write(contents.ToString(CultureInfo.InvariantCulture) + " 0 obj\n<< /Length " + content.Length.ToString(CultureInfo.InvariantCulture) + " >>\nstream\n");
                output.Write(content, 0, content.Length);
                write("\nendstream\nendobj\n");
            }
            long xref = output.Position;
            var table = new StringBuilder();
            table.Append("xref\n0 ").Append((offsets.Count + 1).ToString(CultureInfo.InvariantCulture)).Append("\n0000000000 65535 f \n");
            foreach (long offset in offsets)
                table.Append(offset.ToString("0000000000", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            table.Append("trailer\n<< /Size ").Append((offsets.Count + 1).ToString(CultureInfo.InvariantCulture)).Append(" /Root 1 0 R >>\nstartxref\n")
                 .Append(xref.ToString(CultureInfo.InvariantCulture)).Append("\n%%EOF\n");
            write(table.ToString());
            output.Position = 0;
            output.CopyTo(stream);
        }

        private static List<string> Wrap(PrintItem item)
        {
            var result = new List<string>();
            float width = (item.Width - item.PaddingLeft - item.PaddingRight) * PointsPerUnit;
            foreach (var paragraph in (item.Text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                if (!item.Wrap)
                {
                    result.Add(paragraph);
                    continue;
                }
                var current = new StringBuilder();
                foreach (var word in paragraph.Split(' '))
                {
                    string candidate = current.Length == 0 ? word : current + " " + word;
                    if (current.Length > 0 && Measure(candidate, item) > width)
                    {
                        result.Add(current.ToString());
                        current.Clear().Append(word);
                    }
                    else
                    {
                        current.Clear().Append(candidate);
                    }
                }
                result.Add(current.ToString());
            }
            if (string.IsNullOrEmpty(item.Text))
                result.Clear();
            return result;
        }

        /// <summary>Approximate Helvetica text width in points.</summary>
        private static float Measure(string text, PrintItem item)
        {
            float em = 0;
            foreach (char c in text)
            {
                if (c == ' ' || c == 'i' || c == 'j' || c == 'l' || c == '.' || c == ',' || c == '\'' || c == '|' || c == '!' || c == ':' || c == ';')
                    em += 0.278f;
                else if (char.IsUpper(c) || c == 'm' || c == 'w' || c == '@' || c == '%')
                    em += 0.722f;
                else if (char.IsDigit(c))
                    em += 0.556f;
                else
                    em += 0.5f;
            }
            return em * item.FontSize * (item.Bold ? 1.05f : 1f);
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)").Replace("\t", " ");
        }
    }
}
