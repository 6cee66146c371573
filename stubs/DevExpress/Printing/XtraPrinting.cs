// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 CodeReviewDetailsReport/PageDataViewer/preview models: PaddingInfo, TextAlignment, BorderSide,
// TextExportMode, HtmlExportOptions/HtmlExportMode, ExportOptions.Xls/Xlsx/Html/PrintPreview,
// PrintingSystem.ExportOptions.PrintPreview.ShowOptionsBeforeExport/DefaultFileName).
using DevExpress.XtraPrinting.Native;

namespace DevExpress.XtraPrinting
{
    /// <summary>Inner spacing of a report control, in 1/<c>dpi</c> inch.</summary>
    public struct PaddingInfo
    {
        public PaddingInfo(int left, int right, int top, int bottom, float dpi)
            : this()
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
            Dpi = dpi;
        }

        public int Left { get; set; }

        public int Right { get; set; }

        public int Top { get; set; }

        public int Bottom { get; set; }

        public float Dpi { get; set; }

        /// <summary>A side in hundredths of an inch.</summary>
        internal float ToUnits(int value)
        {
            return Dpi <= 0 ? value : value * 100f / Dpi;
        }
    }

    /// <summary>Where text sits in a report control.</summary>
    public enum TextAlignment
    {
        TopLeft,
        MiddleLeft,
        MiddleRight,
        BottomLeft
    }

    [System.Flags]
    public enum BorderSide
    {
        None = 0
    }

    /// <summary>Whether cells export their values or their shown text.</summary>
    public enum TextExportMode
    {
        Value,
        Text
    }

    public enum HtmlExportMode
    {
        SingleFile
    }

    /// <summary>The file formats a document is exported to.</summary>
    public enum ExportFormat
    {
        Pdf,
        Htm
    }

    public class XlsExportOptions
    {
        public TextExportMode TextExportMode { get; set; }
    }

    public class XlsxExportOptions
    {
        public TextExportMode TextExportMode { get; set; }
    }

    public class HtmlExportOptions
    {
        public HtmlExportOptions()
        {
            TableLayout = true;
        }

        public HtmlExportMode ExportMode { get; set; }

        /// <summary>Lay the HTML out in tables (the stand-in always lays it out in blocks).</summary>
        public bool TableLayout { get; set; }
    }

    public class PrintPreviewOptions
    {
        public PrintPreviewOptions()
        {
            ShowOptionsBeforeExport = true;
        }

        /// <summary>The file name the preview offers when the document is saved or exported.</summary>
        public string DefaultFileName { get; set; }

        /// <summary>Show the export options before exporting (the stand-in's exports have no options to show).</summary>
        public bool ShowOptionsBeforeExport { get; set; }
    }

    public class ExportOptions
    {
        public ExportOptions()
        {
            Xls = new XlsExportOptions();
            Xlsx = new XlsxExportOptions();
            Html = new HtmlExportOptions();
            PrintPreview = new PrintPreviewOptions();
        }

        public XlsExportOptions Xls { get; private set; }

        public XlsxExportOptions Xlsx { get; private set; }

        public HtmlExportOptions Html { get; private set; }

        public PrintPreviewOptions PrintPreview { get; private set; }
    }

    /// <summary>Holds a created document and its export options.</summary>
    public class PrintingSystemBase
    {
        public PrintingSystemBase()
        {
            ExportOptions = new ExportOptions();
        }

        public ExportOptions ExportOptions { get; private set; }

        internal PrintedDocument Document { get; set; }
    }
}
