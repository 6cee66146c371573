/*
 * Displays a code review details report in a hosted WinForms web browser by rendering it to
 * single-file HTML. Show turns the serialized XML data set into a report, applies the filter
 * string stored for the report type, and renders it. EditFilter lets the user change that filter
 * in a modal floating dialog, stores it, and renders again. Reset drops the stored settings and
 * renders unfiltered. Print, EditFilter and rendering use the report and data table that Show
 * sets, and Hide sets the report back to null.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraReports.UI;
using DevExpress.XtraPrinting;
using Devart.ReviewAssistant.Contracts;
using System.IO;
using System.Data;
using Devart.ReviewAssistant.Common;
using System.Windows.Interop;
using System.Windows;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Utils;
using Devart.ReviewAssistant.Store;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms.Integration;

namespace Devart.ReviewAssistant.Reports {
    public class PageDataViewer : DataViewer {
        /// <summary>
        /// Built by Show and set to null by Hide; Print, EditFilter and CreateDocument all use it.
        /// </summary>
        CodeReviewDetailsReport report;
        WindowsFormsHost hostControlWebBrowser;
        WebBrowser webBrowser;
        /// <summary>
        /// Reviews table of the loaded data set; the filter control builds its field list from it,
        /// and Reset clears its row filter.
        /// </summary>
        DataTable dtData;
  
        public PageDataViewer(WindowsFormsHost hostControlWebBrowser, ReportParameters reportParameters, ReportData reportData)
            : base(reportParameters, reportData) {
            // The as cast leaves the browser null if the host's child is not a WebBrowser.
            this.webBrowser = hostControlWebBrowser.Child as WebBrowser;
            this.hostControlWebBrowser = hostControlWebBrowser;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "We use this field from XAML as Binding source.")]
        public override bool HasDefaultSettings {
            get {
                // Settings count as default when there are no parameters, no stored settings, or
                // an empty stored filter; SaveFilterString and Reset raise change notification for
                // this property.
                if (ReportParameters == null)
                    return true;
                var settings = ReviewAssistantOptions.Instance.ReportOptions.GetReportSettings(ReportParameters.ReportType);
                if (settings == null)
                    return true;
                return string.IsNullOrEmpty(settings.FilterString);
            }
        }

        /// <summary>
        /// Returns null when the serialized data set is null or empty; otherwise reads the XML into
        /// a typed data set, binds it and sets the StartDate and EndDate report parameters.
        /// </summary>
        public static CodeReviewDetailsReport GetCodeReviewDetailsReport(ReportData reportData, DateTime reportStartDate, DateTime reportEndDate) {            
            if (!string.IsNullOrEmpty(reportData.SerializedDataSet)) { 
                CodeReviewDetailsReport report = new CodeReviewDetailsReport();
                using (TextReader reader = new StringReader(reportData.SerializedDataSet)) {
                    CodeReviewDetailsReportDataSet dataSet = new CodeReviewDetailsReportDataSet();
                    dataSet.ReadXml(reader);
                    report.DataSource = dataSet;
                    report.Parameters["StartDate"].Value = reportStartDate;
                    report.Parameters["EndDate"].Value = reportEndDate;
                }
                return report;
            }
            return null;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We rethrow all exceptions to our exception helper class.")]
        public override void Show() {
            hostControlWebBrowser.Visibility = Visibility.Visible;
            try {
                // The browser command call sits in an empty catch, so any failure there is ignored
                // and the report still loads.
                int commandId = 63;
                int commandOption = 2;
                dynamic activeX = webBrowser.ActiveXInstance;
                activeX.ExecWB(commandId, commandOption, 100, null);
            }
            catch { }

            try {
                report = GetCodeReviewDetailsReport(ReportData, ReportParameters.StartDate, ReportParameters.EndDate);
                // Rendering happens only when the data source is the typed data set; otherwise
                // nothing is drawn and dtData keeps its earlier value.
                if ((report != null) && (report.DataSource is CodeReviewDetailsReportDataSet)) {
                    dtData = ((CodeReviewDetailsReportDataSet)report.DataSource).Reviews;
                    // Settings are applied first so the stored filter is already in effect for the
                    // first render.
                    SetupSettings();
                    CreateDocument();
                }
            }
            catch (Exception ex) {
                // Load and render failures go to the operation-failed service instead of reaching
                // the caller.
                GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex);
            }
        }

        public override void Hide() {
            hostControlWebBrowser.Visibility = Visibility.Hidden;
            // Clearing the page and dropping the report means the next Show rebuilds everything
            // from ReportData.
            webBrowser.DocumentText = String.Empty;
            report = null;
        }

        public override void Print(DevExpress.Xpf.Printing.DocumentPreviewWindow previewWindow, string documentName) {
            // The bottom margin is hidden while the preview document is built and shown;
            // ShowDialog blocks, so it is restored only after the user closes the preview.
            previewWindow.Model = new CodeReviewDetailsReportPreviewModel(report);
            report.ExportOptions.PrintPreview.DefaultFileName = documentName;
            report.ReviewBottomMarginVisible = false;
            report.CreateDocument(true);
            previewWindow.ShowDialog();
            report.ReviewBottomMarginVisible = true;
        }
        public override void EditFilter() {
            // The dialog starts from the report's current filter, parsed into criteria over the
            // columns of dtData.
            FilterControl filterControl = new FilterControl() { ShowBorder = false };
            filterControl.SourceControl = dtData;
            filterControl.FilterCriteria = CriteriaOperator.Parse(report.FilterString);

            FloatingContainerParameters parameters = new FloatingContainerParameters() {
                Title = "Filter",
                AllowSizing = true,
                Icon = DevExpress.Xpf.Core.Native.ImageHelper.CreateImageFromCoreEmbeddedResource("Filter_16x16.png")
            };
            // Runs when the dialog closes and acts only on a true result. Cleared criteria become
            // an empty string. The filter is stored and the report re-rendered only if the text
            // actually changed, so confirming an unchanged filter does no work.
            parameters.ClosedDelegate += delegate(Nullable<bool> yes) {
                if (yes.HasValue && yes.Value) {
                    string newFilterString = String.Empty;
                    if (filterControl.FilterCriteria != null) {
                        newFilterString = filterControl.FilterCriteria.LegacyToString();
                    } 
                    if (report.FilterString != newFilterString) {
                        report.FilterString = newFilterString;
                        SaveFilterString(report.FilterString);
                        CreateDocument();
                    }
                }
            };
            // Shown modally over the browser host at 500 by 350.
            FloatingContainer.ShowDialogContent(filterControl, hostControlWebBrowser, new System.Windows.Size(500, 350), parameters, ReportsCore.ReportsControl);
        }

        public override void Reset() {
            // Before Show has loaded data there is nothing to reset.
            if (dtData == null)
                return;
            // With the stored settings removed, SetupSettings finds none and sets the report
            // filter to an empty string.
            ReviewAssistantOptions.Instance.ReportOptions.RemoveReportSettings(ReportParameters.ReportType);
            SetupSettings();
            dtData.DefaultView.RowFilter = null;
            CreateDocument();
            OnPropertyChanged("HasDefaultSettings");
        }

        private void CreateDocument() {
            // The previous cursor is saved so the finally block restores it even if rendering or
            // export throws.
            System.Windows.Input.Cursor oldCursor = System.Windows.Input.Mouse.OverrideCursor;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            try {
                this.report.CreateDocument();
                MemoryStream ms = new MemoryStream();
                HtmlExportOptions opts = this.report.ExportOptions.Html;
                // Single-file export yields one HTML stream the browser can load directly; the
                // position is rewound to 0 so the browser reads from the start.
                opts.ExportMode = HtmlExportMode.SingleFile;
                opts.TableLayout = false;
                this.report.ExportToHtml(ms, opts);
                ms.Position = 0;
                webBrowser.DocumentStream = ms;
            }
            finally {
                System.Windows.Input.Mouse.OverrideCursor = oldCursor;
            }
        }

        private void SaveFilterString(string filterString) {
            // Creates settings when none are stored; it writes and notifies only when the value
            // differs, so repeated saves of the same filter change nothing.
            ReportSettings settings = ReviewAssistantOptions.Instance.ReportOptions.GetReportSettings(ReportParameters.ReportType);
            if (settings == null)
                settings = new ReportSettings();
            if (settings.FilterString != filterString) {
                settings.FilterString = filterString;
                ReviewAssistantOptions.Instance.ReportOptions.SetReportSettings(ReportParameters.ReportType, settings);
                OnPropertyChanged("HasDefaultSettings");
            }
        }

        /// <summary>
        /// A null or empty stored filter gives the report an empty filter string.
        /// </summary>
        private void SetupSettings() {
            ReportSettings settings = ReviewAssistantOptions.Instance.ReportOptions.GetReportSettings(ReportParameters.ReportType);
            if (settings == null)
                settings = new ReportSettings();
            string filterString = string.Empty;
            if (!string.IsNullOrEmpty(settings.FilterString))
                filterString = settings.FilterString;
            report.FilterString = filterString;
        }
    }
}
