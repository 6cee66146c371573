/*
 * Keeps one lazily created reports control and the chosen Visual Studio theme, and derives from
 * that theme a DevExpress theme and a foreground brush that value converters read. Reading
 * ReportsControl the first time creates the control and applies the stored theme. SetReportsTheme
 * stores a new theme and reapplies it only once the control exists. ExportReview loads a review,
 * fetches the code review details report for its creation day, narrows it to that review and shows
 * it in a modal preview window. Failures there go to the operation-failed service.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Printing;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace Devart.ReviewAssistant.Reports
{
    public static class ReportsCore
    {
        /// <summary>
        /// Starts as Light (0) until SetReportsTheme runs, which gives MetropolisLight and the blue
        /// brush.
        /// </summary>
        private static VisualStudioTheme visualStudioTheme;
        private static Control reportsControl;
        /// <summary>
        /// Stays null until ApplyTheme first runs, that is, until ReportsControl is first read.
        /// </summary>
        private static Brush foregroundBrush;
        private static Brush foregroundBrushBlue = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF515151"));
        private static SolidColorBrush foregroundBrushDark = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0F0F0"));

        public static Control ReportsControl
        {
            get
            {
                // SwitchTheme runs after the assignment because it does nothing while the field is
                // still null.
                if (reportsControl == null)
                {
                    reportsControl = new ReportsControl();
                    SwitchTheme();
                }

                return reportsControl;
            }
        }

        public static System.Windows.Media.Brush ForegroundBrush
        {
            get { return foregroundBrush; }
            set { foregroundBrush = value; }
        }

        public static void SetReportsTheme(VisualStudioTheme newTheme)
        {
            visualStudioTheme = newTheme;
            // If the control does not exist yet, only the field changes and the theme is applied
            // later by the ReportsControl getter.
            SwitchTheme();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "We rethrow all exceptions to our exception helper class.")]
        public static void ExportReview(Guid reviewId)
        {
            try
            {
                var review = Storage.Instance.Reviews.GetItemById(reviewId);
                if (review == null)
                    return;

                // The range spans the whole calendar day of creation: a review created at 10:30
                // gives midnight that day to midnight the next day.
                ReportParameters parameters = new ReportParameters
                {
                    StartDate = review.RowInfo.Created.Date,
                    EndDate = review.RowInfo.Created.Date.AddDays(1),
                    ReportType = ReportType.CodeReviewDetails,
                    ProjectId = review.ProjectId
                };

                ReportData reportData = Storage.Instance.GetReport(parameters);
                if (IsEmpty(reportData))
                    return;

                var report = PageDataViewer.GetCodeReviewDetailsReport(reportData, DateTime.Now, DateTime.Now);
                if (report == null)
                    return;
                // The report holds every review in that project for that day, so this filter keeps
                // only the requested one.
                report.FilterString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "NumericId = {0}", review.NumericId);
                string reportTypeString = EnumDescription.FromValue(parameters.ReportType).ToString();

                DocumentPreviewWindow documentPreviewWindow = new DocumentPreviewWindow();
                ThemeManager.SetTheme(documentPreviewWindow, GetDevExpressTheme());
                documentPreviewWindow.Owner = Application.Current.MainWindow;
                documentPreviewWindow.ShowTitle = true;

                // document preview window title
                documentPreviewWindow.Title = string.Format(CultureInfo.InvariantCulture, "{0}\t{1}",
                    reportTypeString, TextHelper.GetPlainText(review.Title, true));

                // report file name
                string fileName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}",
                    reportTypeString.Replace(" ", string.Empty), review.NumericId);

                documentPreviewWindow.Model = new CodeReviewDetailsReportPreviewModel(report);
                report.ExportOptions.PrintPreview.DefaultFileName = fileName;
                report.ReviewBottomMarginVisible = false;
                // The document is built before ShowDialog, which blocks until the preview window
                // closes.
                report.CreateDocument(true);
                documentPreviewWindow.ShowDialog();
            }
            catch (Exception exception)
            {
                // Every exception from loading, building or showing the report ends here, so
                // ExportReview itself does not throw.
                GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(exception);
            }
        }

        public static bool IsEmpty(ReportData reportData)
        {
            if (reportData == null)
                return true;

            // Data counts as empty only when there are no rows and the serialized data set is
            // missing or lacks the text "Review". Either one alone makes it non-empty.
            bool emptyData = string.IsNullOrEmpty(reportData.SerializedDataSet) ||
                             !reportData.SerializedDataSet.Contains("Review");
            return (reportData.Rows == null || reportData.Rows.Length == 0) && emptyData;
        }

        public static bool IsDialogOpen()
        {
            // Reading ReportsControl here creates and themes the control if it does not exist yet.
            if (((ReportsControl)ReportsControl).FilterContainer == null)
                return false;

            return true;
        }

        private static void SwitchTheme()
        {
            if (reportsControl != null)
                ApplyTheme();
        }

        [MethodImpl(MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
        private static void ApplyTheme()
        {
            var newTheme = GetDevExpressTheme();
            // Only Dark gets the dark brush, and Light or any unlisted value uses the blue-theme
            // brush.
            switch (visualStudioTheme)
            {
                case VisualStudioTheme.Blue:
                    ForegroundBrush = foregroundBrushBlue;
                    break;
                case VisualStudioTheme.Dark:
                    ForegroundBrush = foregroundBrushDark;
                    break;
                default:
                    ForegroundBrush = foregroundBrushBlue;
                    break;
            }

            // NOTE TThis check is necessary for properly applying theme on the first tool window open 
            // (not to overwrite current ForegroundBrush because of InheritanceBehaviour.FromTheme on FilterBox control)
            if (ThemeManager.GetThemeName(reportsControl) != newTheme.Name)
                ThemeManager.SetTheme(reportsControl, newTheme);
        }

        private static Theme GetDevExpressTheme()
        {
            // Light and any unlisted value map to MetropolisLight.
            switch (visualStudioTheme)
            {
                case VisualStudioTheme.Blue:
                    return Theme.VS2010;
                case VisualStudioTheme.Dark:
                    return Theme.MetropolisDark;
                default:
                    return Theme.MetropolisLight;
            }
        }
    }
}
