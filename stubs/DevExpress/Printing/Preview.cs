// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 ReportsControl/ReportsCore/GridDataViewer/PageDataViewer: DocumentPreviewWindow Model/ShowTitle,
// PrintableControlLink(TableView) DocumentName/CreateDocument(bool)/Dispose/PrintingSystem, LinkBase;
// GridReportPreviewModel : LinkPreviewModel and CodeReviewDetailsReportPreviewModel : XtraReportPreviewModel
// overriding Save/CanOpen and calling Export and Link; NativeItemKindsFactory.Instance.PdfFileItem).
// The preview window shows the created document, prints it through the WPF print dialog and saves it as PDF or HTML.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraReports.UI;
using DevExpress.Xpf.Grid;
using Microsoft.Win32;

namespace DevExpress.Xpf.Printing
{
    /// <summary>Makes a printable document from a control.</summary>
    public abstract class LinkBase : IDisposable
    {
        protected LinkBase()
        {
            PrintingSystem = new PrintingSystemBase();
        }

        /// <summary>The document's title and the default name of the file it is saved to.</summary>
        public string DocumentName { get; set; }

        public PrintingSystemBase PrintingSystem { get; private set; }

        /// <summary>Creates the document (the stand-in always creates it at once).</summary>
        public void CreateDocument(bool buildPagesInBackground)
        {
            PrintingSystem.Document = BuildDocument();
        }

        public void Dispose()
        {
            PrintingSystem.Document = null;
        }

        internal abstract PrintedDocument BuildDocument();
    }

    /// <summary>Prints a grid view: its shown columns, groups, rows and total summaries.</summary>
    public class PrintableControlLink : LinkBase
    {
        private readonly TableView view;

        public PrintableControlLink(TableView view)
        {
            this.view = view;
        }

        internal override PrintedDocument BuildDocument()
        {
            return view == null ? new PrintedDocument { Title = DocumentName } : view.CreatePrintDocument(DocumentName);
        }
    }

    /// <summary>What a preview window shows and does: the document, and saving/exporting it.</summary>
    public abstract class PrintingSystemPreviewModel
    {
        internal Window Owner { get; set; }

        internal abstract PrintingSystemBase PrintingSystemCore { get; }

        internal abstract string DocumentTitle { get; }

        /// <summary>The created document (created now if it wasn't).</summary>
        internal abstract PrintedDocument GetDocument();

        internal void InvokeSave()
        {
            Save(null);
        }

        internal void InvokeExport(ExportFormat format)
        {
            Export(format);
        }

        /// <summary>Saves the document; the stand-in saves it as PDF.</summary>
        protected virtual void Save(object parameter)
        {
            Export(ExportFormat.Pdf);
        }

        /// <summary>Whether a saved document can be opened in the preview (the stand-in opens none).</summary>
        protected virtual bool CanOpen(object parameter)
        {
            return false;
        }

        /// <summary>Asks for a file and writes the document to it. <paramref name="parameter"/> is an
        /// <see cref="ExportFormat"/> or its name; anything else exports to PDF.</summary>
        protected virtual void Export(object parameter)
        {
            ExportFormat format = ExportFormat.Pdf;
            if (parameter is ExportFormat)
                format = (ExportFormat)parameter;
            else if (parameter is string)
                Enum.TryParse((string)parameter, true, out format);

            var document = GetDocument();
            string name = PrintingSystemCore.ExportOptions.PrintPreview.DefaultFileName;
            if (string.IsNullOrEmpty(name))
                name = string.IsNullOrEmpty(DocumentTitle) ? "Document" : DocumentTitle;
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            var dialog = new SaveFileDialog
            {
                FileName = name,
                Filter = format == ExportFormat.Pdf ? "PDF document (*.pdf)|*.pdf" : "HTML document (*.html)|*.html",
                DefaultExt = format == ExportFormat.Pdf ? ".pdf" : ".html",
                AddExtension = true
            };
            if (dialog.ShowDialog(Owner) != true)
                return;
            using (var stream = File.Create(dialog.FileName))
            {
                if (format == ExportFormat.Pdf)
                    PdfDocumentWriter.Write(document, stream);
                else
                    HtmlDocumentWriter.Write(document, stream);
            }
        }
    }

    /// <summary>Preview of a document made by a link.</summary>
    public class LinkPreviewModel : PrintingSystemPreviewModel
    {
        public LinkPreviewModel(LinkBase link)
        {
            Link = link;
        }

        public LinkBase Link { get; private set; }

        internal override PrintingSystemBase PrintingSystemCore
        {
            get { return Link.PrintingSystem; }
        }

        internal override string DocumentTitle
        {
            get { return Link.DocumentName; }
        }

        internal override PrintedDocument GetDocument()
        {
            if (Link.PrintingSystem.Document == null)
                Link.CreateDocument(false);
            return Link.PrintingSystem.Document;
        }
    }

    /// <summary>Preview of a report.</summary>
    public class XtraReportPreviewModel : PrintingSystemPreviewModel
    {
        private readonly XtraReport report;

        public XtraReportPreviewModel(XtraReport report)
        {
            this.report = report;
        }

        internal override PrintingSystemBase PrintingSystemCore
        {
            get { return report.PrintingSystem; }
        }

        internal override string DocumentTitle
        {
            get { return report.Name; }
        }

        internal override PrintedDocument GetDocument()
        {
            if (report.PrintingSystem.Document == null)
                report.CreateDocument();
            return report.PrintingSystem.Document;
        }
    }

    /// <summary>A window that previews a document and prints, saves or exports it.</summary>
    public class DocumentPreviewWindow : Window
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model", typeof(PrintingSystemPreviewModel), typeof(DocumentPreviewWindow), new PropertyMetadata(null, (d, e) => ((DocumentPreviewWindow)d).OnModelChanged()));

        public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register(
            "ShowTitle", typeof(bool), typeof(DocumentPreviewWindow), new PropertyMetadata(false, (d, e) => ((DocumentPreviewWindow)d).UpdateTitle()));

        private readonly FlowDocumentReader reader = new FlowDocumentReader { ViewingMode = FlowDocumentReaderViewingMode.Page };
        private readonly TextBlock title = new TextBlock { FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(6, 4, 6, 4) };

        public DocumentPreviewWindow()
        {
            Width = 900;
            Height = 700;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var toolbar = new ToolBar();
            toolbar.Items.Add(CreateButton("Print...", Print));
            toolbar.Items.Add(CreateButton("Save", () => Model.InvokeSave()));
            toolbar.Items.Add(CreateButton("Export to PDF...", () => Model.InvokeExport(ExportFormat.Pdf)));
            toolbar.Items.Add(CreateButton("Export to HTML...", () => Model.InvokeExport(ExportFormat.Htm)));
            toolbar.Items.Add(CreateButton("Close", Close, false));

            var panel = new DockPanel();
            DockPanel.SetDock(toolbar, Dock.Top);
            DockPanel.SetDock(title, Dock.Top);
            panel.Children.Add(toolbar);
            panel.Children.Add(title);
            panel.Children.Add(reader);
            Content = panel;
            UpdateTitle();
            Loaded += (sender, e) => ShowDocument();
        }

        public PrintingSystemPreviewModel Model
        {
            get { return (PrintingSystemPreviewModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        /// <summary>Show the window's title above the document.</summary>
        public bool ShowTitle
        {
            get { return (bool)GetValue(ShowTitleProperty); }
            set { SetValue(ShowTitleProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == TitleProperty)
                UpdateTitle();
        }

        private Button CreateButton(string text, Action action, bool needsModel = true)
        {
            var button = new Button { Content = text, Margin = new Thickness(2, 0, 2, 0) };
            button.Click += (sender, e) =>
            {
                if (Model != null || !needsModel)
                    action();
            };
            return button;
        }

        private void OnModelChanged()
        {
            if (Model != null)
                Model.Owner = this;
            if (IsLoaded)
                ShowDocument();
        }

        private void UpdateTitle()
        {
            title.Text = Title;
            title.Visibility = ShowTitle && !string.IsNullOrEmpty(Title) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowDocument()
        {
            reader.Document = Model == null ? null : FlowDocumentWriter.Create(Model.GetDocument());
        }

        private void Print()
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
                return;
            // A fresh copy: the one on screen is paginated for the viewer.
            var document = FlowDocumentWriter.Create(Model.GetDocument());
            document.PageWidth = dialog.PrintableAreaWidth;
            document.PageHeight = dialog.PrintableAreaHeight;
            dialog.PrintDocument(((IDocumentPaginatorSource)document).DocumentPaginator, Title);
        }
    }
}

namespace DevExpress.Xpf.Printing.Native
{
    /// <summary>The kinds of items of the preview's export menu.</summary>
    public class NativeItemKindsFactory
    {
        private static readonly NativeItemKindsFactory instance = new NativeItemKindsFactory();

        public static NativeItemKindsFactory Instance
        {
            get { return instance; }
        }

        /// <summary>Export to a PDF file.</summary>
        public ExportFormat PdfFileItem
        {
            get { return ExportFormat.Pdf; }
        }
    }
}
