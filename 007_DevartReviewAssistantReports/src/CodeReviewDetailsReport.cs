/*
 * Prints code reviews from a "Reviews" data member: each review shows its header fields, then its
 * revisions, then its comments grouped by folder and file. BeforePrint handlers read the current
 * row of the revision or comment detail band. They hide captions and labels whose values are
 * empty, turn numeric status and type columns into descriptions, and re-render comment text
 * through one shared RichEditDocumentServer so it takes the control's font. The report header
 * shows the StartDate and EndDate parameters as one date or a range. The review footer forces a
 * page break after every review but the last, and its spacer label prints only while
 * ReviewBottomMarginVisible is true.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.XtraReports.UI;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Globalization;

using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Common;

#endregion

namespace Devart.ReviewAssistant.Reports
{
	/// <summary>
	/// All bands, bindings and BeforePrint wiring are created in InitializeComponent, so the
	/// handlers below run only for the controls attached there.
	/// </summary>
	public class CodeReviewDetailsReport : XtraReport
	{
        /// <summary>
        /// Backing field for ReviewBottomMarginVisible; the constructor sets it to true.
        /// </summary>
        private bool reviewBottomMarginVisible;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraReports.UI.TopMarginBand TopMargin;
        private DevExpress.XtraReports.UI.BottomMarginBand BottomMargin;
        private DevExpress.XtraReports.UI.ReportHeaderBand ReportHeader;
        private DevExpress.XtraReports.UI.XRLabel TitleLabel;
        private DevExpress.XtraReports.UI.GroupFooterBand GroupFooter;
        private DevExpress.XtraReports.UI.XRControlStyle Title;
        private DevExpress.XtraReports.UI.XRControlStyle FieldCaption;
        private DevExpress.XtraReports.UI.XRControlStyle PageInfo;
        private DevExpress.XtraReports.UI.XRControlStyle DataField;
        private DevExpress.XtraReports.UI.DetailBand Detail;
        private DevExpress.XtraReports.UI.GroupHeaderBand ReviewGroupHeader;
        private DevExpress.XtraReports.UI.XRLabel ReviewNameLabel;
        private DevExpress.XtraReports.UI.DetailReportBand CurrentRow;
        private DevExpress.XtraReports.UI.DetailBand RevisionDetail;
        private DevExpress.XtraReports.UI.DetailReportBand CommentDetail;
        private DevExpress.XtraReports.UI.DetailBand CommentDetailBand;
        private DevExpress.XtraReports.UI.GroupHeaderBand FolderGroupHeader;
        private DevExpress.XtraReports.UI.XRLabel FolderLabel;
        private DevExpress.XtraReports.UI.GroupHeaderBand FileGroupHeader;
        private DevExpress.XtraReports.UI.XRLabel FileLabel;
        private DevExpress.XtraReports.UI.XRLabel RevisionCommentLabel;
        private DevExpress.XtraReports.UI.XRLabel RevisionCommentCaptionLabel;
        private DevExpress.XtraReports.UI.XRLabel RevisionLabel;
        private DevExpress.XtraReports.UI.XRLabel RevisionCaptionLabel;
        private DevExpress.XtraReports.UI.XRLabel RevisionAuthorLabel;
        private DevExpress.XtraReports.UI.XRLabel RevisionAuthorCaptionLabel;
        private DevExpress.XtraReports.UI.XRLabel AuthorLabel;
        private DevExpress.XtraReports.UI.XRLabel AuthorCaptionLabel;
        private DevExpress.XtraReports.UI.XRLabel ReviewCaptionLabel;
        private DevExpress.XtraReports.UI.XRLabel ProjectLabel;
        private DevExpress.XtraReports.UI.XRLabel ProjectCaptionLabel;
        private DevExpress.XtraReports.UI.XRLabel ClosedDateLabel;
        private DevExpress.XtraReports.UI.XRLabel ClosedDateCaptionLabel;
        private DevExpress.XtraReports.UI.XRLabel CreatedDateLabel;
        private DevExpress.XtraReports.UI.XRLabel CreatedDateCaptionLabel;
        private DevExpress.XtraReports.UI.XRLabel FileNameLabel;
        private DevExpress.XtraReports.UI.XRLabel FileNameCaptionLabel;
        private DevExpress.XtraReports.UI.XRLabel ReviewersLabel;
        private DevExpress.XtraReports.UI.XRLabel ReviewersCaptionLabel;
        private DevExpress.XtraReports.UI.XRLabel StatusLabel;
        private DevExpress.XtraReports.UI.XRLabel StatusCaptionLabel;
        private DevExpress.XtraReports.UI.GroupHeaderBand CommentsGroupHeader;
        private DevExpress.XtraReports.UI.XRLabel CommentsCaptionLabel;
        private DevExpress.XtraReports.UI.GroupHeaderBand ProjectGroupHeader;
        private DevExpress.XtraReports.UI.XRLabel OfferedSolutionLabel;
        private DevExpress.XtraReports.UI.XRLabel SuggestedSolutionLabel;
        private DevExpress.XtraReports.UI.XRLabel CommentAuthorLabel;
        private DevExpress.XtraReports.UI.XRLabel CommentTypeLabel;
        private DevExpress.XtraReports.UI.XRLabel CommentStatusLabel;
        private DevExpress.XtraReports.Parameters.Parameter dateTimeParameter1;
        private DevExpress.XtraReports.Parameters.Parameter dateTimeParameter0;
        private DevExpress.XtraReports.UI.XRLabel DateRangeLabel;
        private DevExpress.XtraReports.UI.XRRichText CommentRichText;
        private DevExpress.XtraReports.UI.GroupFooterBand ReviewGroupFooter;
        private DevExpress.XtraReports.UI.XRLabel ReviewBottomMarginLabel;
        /// <summary>
        /// One document server is reused for every comment row, so each call to
        /// CommentRichTextEditor_BeforePrint overwrites its text and defaults; Dispose releases it.
        /// </summary>
        private DevExpress.XtraRichEdit.RichEditDocumentServer reDocument = new DevExpress.XtraRichEdit.RichEditDocumentServer();

        /// <summary>
        /// Read at print time by ReviewBottomMargin_BeforePrint, so it must be set before the
        /// document is created to take effect.
        /// </summary>
        public bool ReviewBottomMarginVisible
        {
            get
            {
                return reviewBottomMarginVisible;
            }
            set
            {
                reviewBottomMarginVisible = value;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "InitializeComponent method creates report's controls.")]
		public CodeReviewDetailsReport()
		{
			InitializeComponent();
            // The spacer footer label prints unless a caller turns it off.
            ReviewBottomMarginVisible = true;
            this.InitializeExportSettings();
		}

        private void InitializeExportSettings()
        {
            // XLS and XLSX exports write cell values as text instead of converting them to numbers
            // or dates.
            this.ExportOptions.Xls.TextExportMode = DevExpress.XtraPrinting.TextExportMode.Text;
            this.ExportOptions.Xlsx.TextExportMode = DevExpress.XtraPrinting.TextExportMode.Text;
        }

        #region Event Handlers

        private void CommentStateText_BeforePrint(object sender, PrintEventArgs e)
        {
            var label = sender as XRLabel;
            if (label == null)
                return;

            // The bound column holds the enum as an int; the label's raw number is replaced by the
            // CommentStatusWithDefect description.
            var commentStatus = (CommentStatusWithDefect?)this.CommentDetail.GetCurrentColumnValue<int>("CommentStatus");
            if (commentStatus.HasValue)
                label.Text = EnumDescription.FromValue(commentStatus.Value).Description;
        }

        private void OfferedSolution_BeforePrint(object sender, PrintEventArgs e)
        {
            if (!(sender is XRLabel))
                return;

            // HasSuggestedSolution is read as an int; 0 suppresses the label, and any other value
            // prints it.
            var hasSolution = this.CommentDetail.GetCurrentColumnValue<int>("HasSuggestedSolution");
            if (hasSolution == 0)
                e.Cancel = true;
        }

        private void Comment_BeforePrint(object sender, PrintEventArgs e)
        {
            if (!(sender is XRLabel))
                return;

            // Reads from the revisions band, so the "Comment:" caption is hidden for a revision
            // whose comment is null or empty.
            var comment = this.CurrentRow.GetCurrentColumnValue<string>("Comment");
            e.Cancel = string.IsNullOrEmpty(comment);
        }

        private void SuggestedSolution_BeforePrint(object sender, PrintEventArgs e)
        {
            if (!(sender is XRLabel))
                return;

            // Null or empty solutions are not printed; the label can shrink, so the band loses
            // that height.
            var solution = this.CommentDetail.GetCurrentColumnValue<string>("SuggestedSolution");
            e.Cancel = string.IsNullOrEmpty(solution);
        }

        private void CommentRichTextEditor_BeforePrint(object sender, PrintEventArgs e)
        {
            var richText = sender as XRRichText;
            if (richText == null)
                return;

            // The Text column is loaded as plain text. It is then given the control's font name,
            // size and color and justified paragraphs, and the resulting RTF replaces what the Rtf
            // binding supplied.
            reDocument.Text = this.CommentDetail.GetCurrentColumnValue<string>("Text");
            var documentProperties = reDocument.Document.DefaultCharacterProperties;
            documentProperties.FontName = richText.Font.Name;
            documentProperties.FontSize = richText.Font.Size;
            documentProperties.ForeColor = richText.ForeColor;
            reDocument.Document.DefaultParagraphProperties.Alignment = DevExpress.XtraRichEdit.API.Native.ParagraphAlignment.Justify;

            richText.Rtf = this.reDocument.RtfText;
        }

        private void ReviewBottomMargin_BeforePrint(object sender, PrintEventArgs e)
        {
            // When the property is false, the spacer label is cancelled for every review footer.
            e.Cancel = !this.ReviewBottomMarginVisible;
        }

        private void CommentGroupHeader_BeforePrint(object sender, PrintEventArgs e)
        {
            // Attached to the "File:" caption. It relies on FileNameLabel in the same header
            // already holding the bound Reviews.FileName value, so a review without a file name
            // prints no caption.
            e.Cancel = string.IsNullOrEmpty(this.FileNameLabel.Text);
        }

        private void ExpectedFiles_BeforePrint(object sender, PrintEventArgs e)
        {
            // Shared by the review and project group headers, so both are suppressed when the
            // report has zero rows.
            e.Cancel = this.RowCount == 0;
        }

        private void CommentType_BeforePrint(object sender, PrintEventArgs e)
        {
            var label = sender as XRLabel;
            if (label == null)
                return;

            // A plain Comment gets empty text, so the label shows only for other types. For
            // example, a row whose type is Comment prints nothing, while any other type prints its
            // description.
            var typeValue = (CommentType?)this.CommentDetail.GetCurrentColumnValue<int>("CommentType");
            if (typeValue.HasValue)
                label.Text = typeValue == CommentType.Comment ? string.Empty : EnumDescription.FromValue(typeValue.Value).Description;
        }

        private void XrReportHeader_BeforePrint(object sender, PrintEventArgs e)
        {
            var label = sender as XRLabel;
            if (label == null)
                return;

            // A parameter whose value is not a DateTime yields null here. In that case the label
            // keeps its design text "Date".
            var startDate = this.dateTimeParameter0.Value as DateTime?;
            var endDate = this.dateTimeParameter1.Value as DateTime?;

            if (startDate.HasValue && endDate.HasValue)
            {
                var reportHeader = startDate.Value.ToShortDateString();

                // Equal start and end print as one short date; different values print as "start -
                // end" in the current culture.
                if (startDate != endDate)
                    reportHeader = string.Format(CultureInfo.CurrentCulture, "{0} - {1}", startDate.Value.ToShortDateString(), endDate.Value.ToShortDateString());

                label.Text = reportHeader;
            }
        }

        #endregion

        /// <summary>
        /// Disposes the shared document server as well as the designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            if (disposing && reDocument != null)
                reDocument.Dispose();

            base.Dispose(disposing);
        }

        #region Designer generated code

        /// <summary>
        /// Reviews are grouped by ReviewId, and groups are ordered by their smallest Id,
        /// descending. Revisions (level 0) print before comments (level 1). Comments are sorted by
        /// Id and grouped by Folder and then FileName, each group ordered by its smallest Id, under
        /// a "Comments" header. Neither detail band prints on an empty data source. The page is A4
        /// with margins 77, 38, 77, 77.
        /// </summary>
        private void InitializeComponent()
        {
            DevExpress.XtraReports.UI.XRGroupSortingSummary reviewSortingSummary = new DevExpress.XtraReports.UI.XRGroupSortingSummary();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CodeReviewDetailsReport));
            DevExpress.XtraReports.UI.XRGroupSortingSummary folderSortingSummary = new DevExpress.XtraReports.UI.XRGroupSortingSummary();
            DevExpress.XtraReports.UI.XRGroupSortingSummary fileSortingSummary = new DevExpress.XtraReports.UI.XRGroupSortingSummary();
            this.TopMargin = new DevExpress.XtraReports.UI.TopMarginBand();
            this.BottomMargin = new DevExpress.XtraReports.UI.BottomMarginBand();
            this.ReportHeader = new DevExpress.XtraReports.UI.ReportHeaderBand();
            this.DateRangeLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.TitleLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.dateTimeParameter0 = new DevExpress.XtraReports.Parameters.Parameter();
            this.dateTimeParameter1 = new DevExpress.XtraReports.Parameters.Parameter();
            this.GroupFooter = new DevExpress.XtraReports.UI.GroupFooterBand();
            this.Title = new DevExpress.XtraReports.UI.XRControlStyle();
            this.FieldCaption = new DevExpress.XtraReports.UI.XRControlStyle();
            this.PageInfo = new DevExpress.XtraReports.UI.XRControlStyle();
            this.DataField = new DevExpress.XtraReports.UI.XRControlStyle();
            this.Detail = new DevExpress.XtraReports.UI.DetailBand();
            this.ReviewGroupHeader = new DevExpress.XtraReports.UI.GroupHeaderBand();
            this.StatusLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.StatusCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.ClosedDateLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.ClosedDateCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.CreatedDateLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.CreatedDateCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.FileNameLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.FileNameCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.ReviewersLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.ReviewersCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.AuthorLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.AuthorCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.ReviewCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.ReviewNameLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.CurrentRow = new DevExpress.XtraReports.UI.DetailReportBand();
            this.RevisionDetail = new DevExpress.XtraReports.UI.DetailBand();
            this.RevisionAuthorLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.RevisionAuthorCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.RevisionCommentLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.RevisionCommentCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.RevisionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.RevisionCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.CommentDetail = new DevExpress.XtraReports.UI.DetailReportBand();
            this.CommentDetailBand = new DevExpress.XtraReports.UI.DetailBand();
            this.CommentRichText = new DevExpress.XtraReports.UI.XRRichText();
            this.CommentAuthorLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.CommentTypeLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.OfferedSolutionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.CommentStatusLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.SuggestedSolutionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.FolderGroupHeader = new DevExpress.XtraReports.UI.GroupHeaderBand();
            this.FolderLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.FileGroupHeader = new DevExpress.XtraReports.UI.GroupHeaderBand();
            this.FileLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.CommentsGroupHeader = new DevExpress.XtraReports.UI.GroupHeaderBand();
            this.CommentsCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.ProjectCaptionLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.ProjectLabel = new DevExpress.XtraReports.UI.XRLabel();
            this.ProjectGroupHeader = new DevExpress.XtraReports.UI.GroupHeaderBand();
            this.ReviewGroupFooter = new DevExpress.XtraReports.UI.GroupFooterBand();
            this.ReviewBottomMarginLabel = new DevExpress.XtraReports.UI.XRLabel();
            ((System.ComponentModel.ISupportInitialize)(this.CommentRichText)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // TopMargin
            // 
            this.TopMargin.HeightF = 77F;
            this.TopMargin.Name = "TopMargin";
            this.TopMargin.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.TopMargin.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // BottomMargin
            // 
            this.BottomMargin.HeightF = 77F;
            this.BottomMargin.Name = "BottomMargin";
            this.BottomMargin.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.BottomMargin.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // ReportHeader
            // 
            this.ReportHeader.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.DateRangeLabel,
            this.TitleLabel});
            this.ReportHeader.HeightF = 46.11114F;
            this.ReportHeader.Name = "ReportHeader";
            this.ReportHeader.StylePriority.UseFont = false;
            // 
            // DateRangeLabel
            // 
            this.DateRangeLabel.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.DateRangeLabel.KeepTogether = true;
            this.DateRangeLabel.LocationFloat = new DevExpress.Utils.PointFloat(278.0419F, 0F);
            this.DateRangeLabel.Name = "DateRangeLabel";
            this.DateRangeLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 10, 100F);
            this.DateRangeLabel.SizeF = new System.Drawing.SizeF(433.9581F, 46.11114F);
            this.DateRangeLabel.StylePriority.UseBackColor = false;
            this.DateRangeLabel.StylePriority.UseFont = false;
            this.DateRangeLabel.StylePriority.UsePadding = false;
            this.DateRangeLabel.StylePriority.UseTextAlignment = false;
            this.DateRangeLabel.Text = "Date";
            this.DateRangeLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.DateRangeLabel.BeforePrint += new System.Drawing.Printing.PrintEventHandler(this.XrReportHeader_BeforePrint);
            // 
            // TitleLabel
            // 
            this.TitleLabel.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.TitleLabel.ForeColor = System.Drawing.Color.Black;
            this.TitleLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.TitleLabel.Name = "TitleLabel";
            this.TitleLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 10, 100F);
            this.TitleLabel.SizeF = new System.Drawing.SizeF(278.0418F, 46.11113F);
            this.TitleLabel.StyleName = "Title";
            this.TitleLabel.StylePriority.UseFont = false;
            this.TitleLabel.StylePriority.UseForeColor = false;
            this.TitleLabel.StylePriority.UsePadding = false;
            this.TitleLabel.StylePriority.UseTextAlignment = false;
            this.TitleLabel.Text = "Code Review Details";
            this.TitleLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // dateTimeParameter0
            // 
            this.dateTimeParameter0.Name = "StartDate";
            this.dateTimeParameter0.Type = typeof(System.DateTime);
            this.dateTimeParameter0.Visible = false;
            // 
            // dateTimeParameter1
            // 
            this.dateTimeParameter1.Name = "EndDate";
            this.dateTimeParameter1.Type = typeof(System.DateTime);
            this.dateTimeParameter1.Visible = false;
            // 
            // GroupFooter
            // 
            this.GroupFooter.HeightF = 1F;
            this.GroupFooter.Name = "GroupFooter";
            // 
            // Title
            // 
            this.Title.BackColor = System.Drawing.Color.Transparent;
            this.Title.BorderColor = System.Drawing.Color.Black;
            this.Title.Borders = DevExpress.XtraPrinting.BorderSide.None;
            this.Title.BorderWidth = 1F;
            this.Title.Font = new System.Drawing.Font("Times New Roman", 20F, System.Drawing.FontStyle.Bold);
            this.Title.ForeColor = System.Drawing.Color.Maroon;
            this.Title.Name = "Title";
            // 
            // FieldCaption
            // 
            this.FieldCaption.BackColor = System.Drawing.Color.Transparent;
            this.FieldCaption.BorderColor = System.Drawing.Color.Black;
            this.FieldCaption.Borders = DevExpress.XtraPrinting.BorderSide.None;
            this.FieldCaption.BorderWidth = 1F;
            this.FieldCaption.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
            this.FieldCaption.ForeColor = System.Drawing.Color.Maroon;
            this.FieldCaption.Name = "FieldCaption";
            // 
            // PageInfo
            // 
            this.PageInfo.BackColor = System.Drawing.Color.Transparent;
            this.PageInfo.BorderColor = System.Drawing.Color.Black;
            this.PageInfo.Borders = DevExpress.XtraPrinting.BorderSide.None;
            this.PageInfo.BorderWidth = 1F;
            this.PageInfo.Font = new System.Drawing.Font("Times New Roman", 10F, System.Drawing.FontStyle.Bold);
            this.PageInfo.ForeColor = System.Drawing.Color.Black;
            this.PageInfo.Name = "PageInfo";
            // 
            // DataField
            // 
            this.DataField.BackColor = System.Drawing.Color.Transparent;
            this.DataField.BorderColor = System.Drawing.Color.Black;
            this.DataField.Borders = DevExpress.XtraPrinting.BorderSide.None;
            this.DataField.BorderWidth = 1F;
            this.DataField.Font = new System.Drawing.Font("Times New Roman", 10F);
            this.DataField.ForeColor = System.Drawing.Color.Black;
            this.DataField.Name = "DataField";
            this.DataField.Padding = new DevExpress.XtraPrinting.PaddingInfo(2, 2, 0, 0, 100F);
            // 
            // Detail
            // 
            this.Detail.HeightF = 0F;
            this.Detail.Name = "Detail";
            // 
            // ReviewGroupHeader
            // 
            this.ReviewGroupHeader.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.StatusLabel,
            this.StatusCaptionLabel,
            this.ClosedDateLabel,
            this.ClosedDateCaptionLabel,
            this.CreatedDateLabel,
            this.CreatedDateCaptionLabel,
            this.FileNameLabel,
            this.FileNameCaptionLabel,
            this.ReviewersLabel,
            this.ReviewersCaptionLabel,
            this.AuthorLabel,
            this.AuthorCaptionLabel,
            this.ReviewCaptionLabel,
            this.ReviewNameLabel});
            this.ReviewGroupHeader.GroupFields.AddRange(new DevExpress.XtraReports.UI.GroupField[] {
            new DevExpress.XtraReports.UI.GroupField("ReviewId", DevExpress.XtraReports.UI.XRColumnSortOrder.Ascending)});
            this.ReviewGroupHeader.HeightF = 252.125F;
            this.ReviewGroupHeader.Name = "ReviewGroupHeader";
            reviewSortingSummary.Enabled = true;
            reviewSortingSummary.FieldName = "Id";
            reviewSortingSummary.Function = DevExpress.XtraReports.UI.SortingSummaryFunction.Min;
            reviewSortingSummary.IgnoreNullValues = true;
            reviewSortingSummary.SortOrder = DevExpress.XtraReports.UI.XRColumnSortOrder.Descending;
            this.ReviewGroupHeader.SortingSummary = reviewSortingSummary;
            this.ReviewGroupHeader.BeforePrint += new System.Drawing.Printing.PrintEventHandler(this.ExpectedFiles_BeforePrint);
            // 
            // StatusLabel
            // 
            this.StatusLabel.CanGrow = false;
            this.StatusLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Status")});
            this.StatusLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.StatusLabel.LocationFloat = new DevExpress.Utils.PointFloat(99.99998F, 220.375F);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.StatusLabel.SizeF = new System.Drawing.SizeF(612F, 31.75005F);
            this.StatusLabel.StylePriority.UseFont = false;
            this.StatusLabel.StylePriority.UsePadding = false;
            this.StatusLabel.StylePriority.UseTextAlignment = false;
            this.StatusLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.StatusLabel.WordWrap = false;
            // 
            // StatusCaptionLabel
            // 
            this.StatusCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.StatusCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 220.375F);
            this.StatusCaptionLabel.Name = "StatusCaptionLabel";
            this.StatusCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.StatusCaptionLabel.SizeF = new System.Drawing.SizeF(100F, 31.75003F);
            this.StatusCaptionLabel.StylePriority.UseFont = false;
            this.StatusCaptionLabel.StylePriority.UsePadding = false;
            this.StatusCaptionLabel.StylePriority.UseTextAlignment = false;
            this.StatusCaptionLabel.Text = "Status:";
            this.StatusCaptionLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // ClosedDateLabel
            // 
            this.ClosedDateLabel.CanGrow = false;
            this.ClosedDateLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.ClosedDate", "{0:g}")});
            this.ClosedDateLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ClosedDateLabel.LocationFloat = new DevExpress.Utils.PointFloat(99.99998F, 189.7917F);
            this.ClosedDateLabel.Name = "ClosedDateLabel";
            this.ClosedDateLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.ClosedDateLabel.SizeF = new System.Drawing.SizeF(612F, 29.99998F);
            this.ClosedDateLabel.StylePriority.UseFont = false;
            this.ClosedDateLabel.StylePriority.UsePadding = false;
            this.ClosedDateLabel.StylePriority.UseTextAlignment = false;
            this.ClosedDateLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.ClosedDateLabel.WordWrap = false;
            // 
            // ClosedDateCaptionLabel
            // 
            this.ClosedDateCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ClosedDateCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 189.7917F);
            this.ClosedDateCaptionLabel.Name = "ClosedDateCaptionLabel";
            this.ClosedDateCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.ClosedDateCaptionLabel.SizeF = new System.Drawing.SizeF(100F, 30.5833F);
            this.ClosedDateCaptionLabel.StylePriority.UseFont = false;
            this.ClosedDateCaptionLabel.StylePriority.UsePadding = false;
            this.ClosedDateCaptionLabel.StylePriority.UseTextAlignment = false;
            this.ClosedDateCaptionLabel.Text = "Closed:";
            this.ClosedDateCaptionLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // CreatedDateLabel
            // 
            this.CreatedDateLabel.CanGrow = false;
            this.CreatedDateLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.CreatedDate", "{0:g}")});
            this.CreatedDateLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CreatedDateLabel.LocationFloat = new DevExpress.Utils.PointFloat(99.99998F, 136.75F);
            this.CreatedDateLabel.Name = "CreatedDateLabel";
            this.CreatedDateLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 25, 0, 100F);
            this.CreatedDateLabel.SizeF = new System.Drawing.SizeF(612F, 53.0417F);
            this.CreatedDateLabel.StylePriority.UseFont = false;
            this.CreatedDateLabel.StylePriority.UsePadding = false;
            this.CreatedDateLabel.StylePriority.UseTextAlignment = false;
            this.CreatedDateLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.CreatedDateLabel.WordWrap = false;
            // 
            // CreatedDateCaptionLabel
            // 
            this.CreatedDateCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CreatedDateCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 136.75F);
            this.CreatedDateCaptionLabel.Name = "CreatedDateCaptionLabel";
            this.CreatedDateCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 25, 0, 100F);
            this.CreatedDateCaptionLabel.SizeF = new System.Drawing.SizeF(100F, 53.0417F);
            this.CreatedDateCaptionLabel.StylePriority.UseFont = false;
            this.CreatedDateCaptionLabel.StylePriority.UsePadding = false;
            this.CreatedDateCaptionLabel.StylePriority.UseTextAlignment = false;
            this.CreatedDateCaptionLabel.Text = "Created:";
            this.CreatedDateCaptionLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // FileNameLabel
            // 
            this.FileNameLabel.CanShrink = true;
            this.FileNameLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.FileName")});
            this.FileNameLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FileNameLabel.LocationFloat = new DevExpress.Utils.PointFloat(100F, 106.75F);
            this.FileNameLabel.Name = "FileNameLabel";
            this.FileNameLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.FileNameLabel.SizeF = new System.Drawing.SizeF(611.9998F, 29.99999F);
            this.FileNameLabel.StylePriority.UseFont = false;
            this.FileNameLabel.StylePriority.UsePadding = false;
            this.FileNameLabel.StylePriority.UseTextAlignment = false;
            this.FileNameLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // FileNameCaptionLabel
            // 
            this.FileNameCaptionLabel.CanShrink = true;
            this.FileNameCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FileNameCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 106.7499F);
            this.FileNameCaptionLabel.Name = "FileNameCaptionLabel";
            this.FileNameCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.FileNameCaptionLabel.SizeF = new System.Drawing.SizeF(100F, 30F);
            this.FileNameCaptionLabel.StylePriority.UseFont = false;
            this.FileNameCaptionLabel.StylePriority.UsePadding = false;
            this.FileNameCaptionLabel.StylePriority.UseTextAlignment = false;
            this.FileNameCaptionLabel.Text = "File:";
            this.FileNameCaptionLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.FileNameCaptionLabel.BeforePrint += new System.Drawing.Printing.PrintEventHandler(this.CommentGroupHeader_BeforePrint);
            // 
            // ReviewersLabel
            // 
            this.ReviewersLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Reviewers")});
            this.ReviewersLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ReviewersLabel.LocationFloat = new DevExpress.Utils.PointFloat(100F, 76.74999F);
            this.ReviewersLabel.Multiline = true;
            this.ReviewersLabel.Name = "ReviewersLabel";
            this.ReviewersLabel.NullValueText = "None";
            this.ReviewersLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.ReviewersLabel.SizeF = new System.Drawing.SizeF(611.9998F, 30F);
            this.ReviewersLabel.StylePriority.UseFont = false;
            this.ReviewersLabel.StylePriority.UsePadding = false;
            this.ReviewersLabel.StylePriority.UseTextAlignment = false;
            this.ReviewersLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // ReviewersCaptionLabel
            // 
            this.ReviewersCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ReviewersCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 76.74996F);
            this.ReviewersCaptionLabel.Name = "ReviewersCaptionLabel";
            this.ReviewersCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.ReviewersCaptionLabel.SizeF = new System.Drawing.SizeF(100F, 29.99998F);
            this.ReviewersCaptionLabel.StylePriority.UseFont = false;
            this.ReviewersCaptionLabel.StylePriority.UsePadding = false;
            this.ReviewersCaptionLabel.StylePriority.UseTextAlignment = false;
            this.ReviewersCaptionLabel.Text = "Reviewers:";
            this.ReviewersCaptionLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // AuthorLabel
            // 
            this.AuthorLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Author")});
            this.AuthorLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.AuthorLabel.LocationFloat = new DevExpress.Utils.PointFloat(100F, 46.75F);
            this.AuthorLabel.Name = "AuthorLabel";
            this.AuthorLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.AuthorLabel.SizeF = new System.Drawing.SizeF(611.9998F, 30F);
            this.AuthorLabel.StylePriority.UseFont = false;
            this.AuthorLabel.StylePriority.UsePadding = false;
            this.AuthorLabel.StylePriority.UseTextAlignment = false;
            this.AuthorLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // AuthorCaptionLabel
            // 
            this.AuthorCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.AuthorCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 46.74997F);
            this.AuthorCaptionLabel.Name = "AuthorCaptionLabel";
            this.AuthorCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.AuthorCaptionLabel.SizeF = new System.Drawing.SizeF(100F, 30F);
            this.AuthorCaptionLabel.StylePriority.UseFont = false;
            this.AuthorCaptionLabel.StylePriority.UsePadding = false;
            this.AuthorCaptionLabel.StylePriority.UseTextAlignment = false;
            this.AuthorCaptionLabel.Text = "Author:";
            this.AuthorCaptionLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // ReviewCaptionLabel
            // 
            this.ReviewCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ReviewCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.ReviewCaptionLabel.Name = "ReviewCaptionLabel";
            this.ReviewCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.ReviewCaptionLabel.SizeF = new System.Drawing.SizeF(93.9997F, 46.74997F);
            this.ReviewCaptionLabel.StylePriority.UseFont = false;
            this.ReviewCaptionLabel.StylePriority.UsePadding = false;
            this.ReviewCaptionLabel.StylePriority.UseTextAlignment = false;
            this.ReviewCaptionLabel.Text = "Review";
            this.ReviewCaptionLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // ReviewNameLabel
            // 
            this.ReviewNameLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Title")});
            this.ReviewNameLabel.Font = new System.Drawing.Font("Segoe UI", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.ReviewNameLabel.LocationFloat = new DevExpress.Utils.PointFloat(93.99971F, 0F);
            this.ReviewNameLabel.Name = "ReviewNameLabel";
            this.ReviewNameLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 10, 100F);
            this.ReviewNameLabel.SizeF = new System.Drawing.SizeF(618.0003F, 46.74997F);
            this.ReviewNameLabel.StylePriority.UseFont = false;
            this.ReviewNameLabel.StylePriority.UsePadding = false;
            this.ReviewNameLabel.StylePriority.UseTextAlignment = false;
            this.ReviewNameLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // CurrentRow
            // 
            this.CurrentRow.Bands.AddRange(new DevExpress.XtraReports.UI.Band[] {
            this.RevisionDetail});
            this.CurrentRow.DataMember = "Reviews.Revisions";
            this.CurrentRow.Level = 0;
            this.CurrentRow.Name = "CurrentRow";
            this.CurrentRow.ReportPrintOptions.PrintOnEmptyDataSource = false;
            // 
            // RevisionDetail
            // 
            this.RevisionDetail.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.RevisionAuthorLabel,
            this.RevisionAuthorCaptionLabel,
            this.RevisionCommentLabel,
            this.RevisionCommentCaptionLabel,
            this.RevisionLabel,
            this.RevisionCaptionLabel});
            this.RevisionDetail.HeightF = 105.2917F;
            this.RevisionDetail.Name = "RevisionDetail";
            // 
            // RevisionAuthorLabel
            // 
            this.RevisionAuthorLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Revisions.Author")});
            this.RevisionAuthorLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.RevisionAuthorLabel.LocationFloat = new DevExpress.Utils.PointFloat(99.99998F, 73.41663F);
            this.RevisionAuthorLabel.Name = "RevisionAuthorLabel";
            this.RevisionAuthorLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 4, 4, 100F);
            this.RevisionAuthorLabel.SizeF = new System.Drawing.SizeF(612F, 31.87504F);
            this.RevisionAuthorLabel.StylePriority.UseFont = false;
            this.RevisionAuthorLabel.StylePriority.UsePadding = false;
            this.RevisionAuthorLabel.StylePriority.UseTextAlignment = false;
            this.RevisionAuthorLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // RevisionAuthorCaptionLabel
            // 
            this.RevisionAuthorCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.RevisionAuthorCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 73.41663F);
            this.RevisionAuthorCaptionLabel.Name = "RevisionAuthorCaptionLabel";
            this.RevisionAuthorCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 4, 4, 100F);
            this.RevisionAuthorCaptionLabel.SizeF = new System.Drawing.SizeF(99.99998F, 31.87505F);
            this.RevisionAuthorCaptionLabel.StylePriority.UseFont = false;
            this.RevisionAuthorCaptionLabel.StylePriority.UsePadding = false;
            this.RevisionAuthorCaptionLabel.StylePriority.UseTextAlignment = false;
            this.RevisionAuthorCaptionLabel.Text = "Author:";
            this.RevisionAuthorCaptionLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // RevisionCommentLabel
            // 
            this.RevisionCommentLabel.CanShrink = true;
            this.RevisionCommentLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Revisions.Comment")});
            this.RevisionCommentLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.RevisionCommentLabel.LocationFloat = new DevExpress.Utils.PointFloat(100F, 43.41666F);
            this.RevisionCommentLabel.Name = "RevisionCommentLabel";
            this.RevisionCommentLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 4, 4, 100F);
            this.RevisionCommentLabel.SizeF = new System.Drawing.SizeF(612F, 29.99999F);
            this.RevisionCommentLabel.StylePriority.UseFont = false;
            this.RevisionCommentLabel.StylePriority.UsePadding = false;
            this.RevisionCommentLabel.StylePriority.UseTextAlignment = false;
            this.RevisionCommentLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            // 
            // RevisionCommentCaptionLabel
            // 
            this.RevisionCommentCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.RevisionCommentCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 43.41666F);
            this.RevisionCommentCaptionLabel.Name = "RevisionCommentCaptionLabel";
            this.RevisionCommentCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 4, 4, 100F);
            this.RevisionCommentCaptionLabel.SizeF = new System.Drawing.SizeF(99.99999F, 30F);
            this.RevisionCommentCaptionLabel.StylePriority.UseFont = false;
            this.RevisionCommentCaptionLabel.StylePriority.UsePadding = false;
            this.RevisionCommentCaptionLabel.StylePriority.UseTextAlignment = false;
            this.RevisionCommentCaptionLabel.Text = "Comment:";
            this.RevisionCommentCaptionLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.TopLeft;
            this.RevisionCommentCaptionLabel.BeforePrint += new System.Drawing.Printing.PrintEventHandler(this.Comment_BeforePrint);
            // 
            // RevisionLabel
            // 
            this.RevisionLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Revisions.Revision")});
            this.RevisionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.RevisionLabel.LocationFloat = new DevExpress.Utils.PointFloat(191.3366F, 0F);
            this.RevisionLabel.Name = "RevisionLabel";
            this.RevisionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 15, 0, 100F);
            this.RevisionLabel.SizeF = new System.Drawing.SizeF(520.6635F, 43.41663F);
            this.RevisionLabel.StylePriority.UseFont = false;
            this.RevisionLabel.StylePriority.UsePadding = false;
            // 
            // RevisionCaptionLabel
            // 
            this.RevisionCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.RevisionCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.RevisionCaptionLabel.Name = "RevisionCaptionLabel";
            this.RevisionCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 15, 0, 100F);
            this.RevisionCaptionLabel.SizeF = new System.Drawing.SizeF(191.3366F, 43.41663F);
            this.RevisionCaptionLabel.StylePriority.UseFont = false;
            this.RevisionCaptionLabel.StylePriority.UsePadding = false;
            this.RevisionCaptionLabel.StylePriority.UseTextAlignment = false;
            this.RevisionCaptionLabel.Text = "Revision";
            // 
            // CommentDetail
            // 
            this.CommentDetail.Bands.AddRange(new DevExpress.XtraReports.UI.Band[] {
            this.CommentDetailBand,
            this.FolderGroupHeader,
            this.FileGroupHeader,
            this.CommentsGroupHeader});
            this.CommentDetail.DataMember = "Reviews.Comments";
            this.CommentDetail.Level = 1;
            this.CommentDetail.Name = "CommentDetail";
            this.CommentDetail.ReportPrintOptions.PrintOnEmptyDataSource = false;
            // 
            // CommentDetailBand
            // 
            this.CommentDetailBand.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.CommentRichText,
            this.CommentAuthorLabel,
            this.CommentTypeLabel,
            this.OfferedSolutionLabel,
            this.CommentStatusLabel,
            this.SuggestedSolutionLabel});
            this.CommentDetailBand.HeightF = 62.17268F;
            this.CommentDetailBand.KeepTogether = true;
            this.CommentDetailBand.Name = "CommentDetailBand";
            this.CommentDetailBand.SortFields.AddRange(new DevExpress.XtraReports.UI.GroupField[] {
            new DevExpress.XtraReports.UI.GroupField("Id", DevExpress.XtraReports.UI.XRColumnSortOrder.Ascending)});
            // 
            // CommentRichText
            // 
            this.CommentRichText.CanShrink = true;
            this.CommentRichText.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Rtf", null, "Reviews.Comments.Text")});
            this.CommentRichText.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CommentRichText.LocationFloat = new DevExpress.Utils.PointFloat(0F, 30.00005F);
            this.CommentRichText.Name = "CommentRichText";
            this.CommentRichText.Padding = new DevExpress.XtraPrinting.PaddingInfo(35, 0, 0, 0, 100F);
            this.CommentRichText.SerializableRtfString = resources.GetString("CommentRichText.SerializableRtfString");
            this.CommentRichText.SizeF = new System.Drawing.SizeF(712F, 25F);
            this.CommentRichText.StylePriority.UseFont = false;
            this.CommentRichText.StylePriority.UsePadding = false;
            this.CommentRichText.BeforePrint += new System.Drawing.Printing.PrintEventHandler(this.CommentRichTextEditor_BeforePrint);
            // 
            // CommentAuthorLabel
            // 
            this.CommentAuthorLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Comments.Author")});
            this.CommentAuthorLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CommentAuthorLabel.KeepTogether = true;
            this.CommentAuthorLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.CommentAuthorLabel.Name = "CommentAuthorLabel";
            this.CommentAuthorLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(35, 0, 4, 4, 100F);
            this.CommentAuthorLabel.SizeF = new System.Drawing.SizeF(569.807F, 30F);
            this.CommentAuthorLabel.StylePriority.UseFont = false;
            this.CommentAuthorLabel.StylePriority.UsePadding = false;
            this.CommentAuthorLabel.StylePriority.UseTextAlignment = false;
            this.CommentAuthorLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // CommentTypeLabel
            // 
            this.CommentTypeLabel.CanShrink = true;
            this.CommentTypeLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Comments.CommentType")});
            this.CommentTypeLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CommentTypeLabel.KeepTogether = true;
            this.CommentTypeLabel.LocationFloat = new DevExpress.Utils.PointFloat(569.807F, 6.357829E-05F);
            this.CommentTypeLabel.Name = "CommentTypeLabel";
            this.CommentTypeLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 4, 4, 100F);
            this.CommentTypeLabel.SizeF = new System.Drawing.SizeF(74.91663F, 30F);
            this.CommentTypeLabel.StylePriority.UseFont = false;
            this.CommentTypeLabel.StylePriority.UsePadding = false;
            this.CommentTypeLabel.StylePriority.UseTextAlignment = false;
            this.CommentTypeLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleRight;
            this.CommentTypeLabel.BeforePrint += new System.Drawing.Printing.PrintEventHandler(this.CommentType_BeforePrint);
            // 
            // OfferedSolutionLabel
            // 
            this.OfferedSolutionLabel.CanShrink = true;
            this.OfferedSolutionLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Comments.HasSuggestedSolution", "{0}")});
            this.OfferedSolutionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.OfferedSolutionLabel.KeepTogether = true;
            this.OfferedSolutionLabel.LocationFloat = new DevExpress.Utils.PointFloat(399.6089F, 55.00006F);
            this.OfferedSolutionLabel.Name = "OfferedSolutionLabel";
            this.OfferedSolutionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 4, 4, 100F);
            this.OfferedSolutionLabel.SizeF = new System.Drawing.SizeF(312.3909F, 2.000076F);
            this.OfferedSolutionLabel.StylePriority.UseFont = false;
            this.OfferedSolutionLabel.StylePriority.UsePadding = false;
            this.OfferedSolutionLabel.StylePriority.UseTextAlignment = false;
            this.OfferedSolutionLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleRight;
            this.OfferedSolutionLabel.BeforePrint += new System.Drawing.Printing.PrintEventHandler(this.OfferedSolution_BeforePrint);
            // 
            // CommentStatusLabel
            // 
            this.CommentStatusLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Comments.CommentStatus")});
            this.CommentStatusLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.CommentStatusLabel.KeepTogether = true;
            this.CommentStatusLabel.LocationFloat = new DevExpress.Utils.PointFloat(644.7236F, 7.947285E-05F);
            this.CommentStatusLabel.Name = "CommentStatusLabel";
            this.CommentStatusLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 4, 4, 100F);
            this.CommentStatusLabel.SizeF = new System.Drawing.SizeF(67.27643F, 30F);
            this.CommentStatusLabel.StylePriority.UseFont = false;
            this.CommentStatusLabel.StylePriority.UsePadding = false;
            this.CommentStatusLabel.StylePriority.UseTextAlignment = false;
            this.CommentStatusLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleRight;
            this.CommentStatusLabel.BeforePrint += new System.Drawing.Printing.PrintEventHandler(this.CommentStateText_BeforePrint);
            // 
            // SuggestedSolutionLabel
            // 
            this.SuggestedSolutionLabel.CanShrink = true;
            this.SuggestedSolutionLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Comments.SuggestedSolution", "{0}")});
            this.SuggestedSolutionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.SuggestedSolutionLabel.KeepTogether = true;
            this.SuggestedSolutionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 55.00001F);
            this.SuggestedSolutionLabel.Name = "SuggestedSolutionLabel";
            this.SuggestedSolutionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(35, 0, 4, 4, 100F);
            this.SuggestedSolutionLabel.SizeF = new System.Drawing.SizeF(399.6089F, 2.083435F);
            this.SuggestedSolutionLabel.StylePriority.UseFont = false;
            this.SuggestedSolutionLabel.StylePriority.UsePadding = false;
            this.SuggestedSolutionLabel.BeforePrint += new System.Drawing.Printing.PrintEventHandler(this.SuggestedSolution_BeforePrint);
            // 
            // FolderGroupHeader
            // 
            this.FolderGroupHeader.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.FolderLabel});
            this.FolderGroupHeader.GroupFields.AddRange(new DevExpress.XtraReports.UI.GroupField[] {
            new DevExpress.XtraReports.UI.GroupField("Folder", DevExpress.XtraReports.UI.XRColumnSortOrder.Ascending)});
            this.FolderGroupHeader.HeightF = 20F;
            this.FolderGroupHeader.Level = 1;
            this.FolderGroupHeader.Name = "FolderGroupHeader";
            folderSortingSummary.Enabled = true;
            folderSortingSummary.FieldName = "Id";
            folderSortingSummary.Function = DevExpress.XtraReports.UI.SortingSummaryFunction.Min;
            folderSortingSummary.IgnoreNullValues = true;
            this.FolderGroupHeader.SortingSummary = folderSortingSummary;
            // 
            // FolderLabel
            // 
            this.FolderLabel.CanShrink = true;
            this.FolderLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Comments.Folder")});
            this.FolderLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FolderLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.FolderLabel.Name = "FolderLabel";
            this.FolderLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 2, 2, 100F);
            this.FolderLabel.SizeF = new System.Drawing.SizeF(712F, 20F);
            this.FolderLabel.StylePriority.UseFont = false;
            this.FolderLabel.StylePriority.UsePadding = false;
            // 
            // FileGroupHeader
            // 
            this.FileGroupHeader.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.FileLabel});
            this.FileGroupHeader.GroupFields.AddRange(new DevExpress.XtraReports.UI.GroupField[] {
            new DevExpress.XtraReports.UI.GroupField("FileName", DevExpress.XtraReports.UI.XRColumnSortOrder.Ascending)});
            this.FileGroupHeader.HeightF = 20F;
            this.FileGroupHeader.Name = "FileGroupHeader";
            fileSortingSummary.Enabled = true;
            fileSortingSummary.FieldName = "Id";
            fileSortingSummary.Function = DevExpress.XtraReports.UI.SortingSummaryFunction.Min;
            fileSortingSummary.IgnoreNullValues = true;
            this.FileGroupHeader.SortingSummary = fileSortingSummary;
            // 
            // FileLabel
            // 
            this.FileLabel.CanShrink = true;
            this.FileLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.Comments.FileName")});
            this.FileLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.FileLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.FileLabel.Name = "FileLabel";
            this.FileLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(17, 0, 2, 2, 100F);
            this.FileLabel.SizeF = new System.Drawing.SizeF(712F, 20F);
            this.FileLabel.StylePriority.UseFont = false;
            this.FileLabel.StylePriority.UsePadding = false;
            // 
            // CommentsGroupHeader
            // 
            this.CommentsGroupHeader.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.CommentsCaptionLabel});
            this.CommentsGroupHeader.HeightF = 55.91666F;
            this.CommentsGroupHeader.Level = 2;
            this.CommentsGroupHeader.Name = "CommentsGroupHeader";
            // 
            // CommentsCaptionLabel
            // 
            this.CommentsCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.CommentsCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.CommentsCaptionLabel.Name = "CommentsCaptionLabel";
            this.CommentsCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 30, 0, 100F);
            this.CommentsCaptionLabel.SizeF = new System.Drawing.SizeF(712F, 55.91661F);
            this.CommentsCaptionLabel.StylePriority.UseFont = false;
            this.CommentsCaptionLabel.StylePriority.UsePadding = false;
            this.CommentsCaptionLabel.StylePriority.UseTextAlignment = false;
            this.CommentsCaptionLabel.Text = "Comments";
            this.CommentsCaptionLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.BottomLeft;
            // 
            // ProjectCaptionLabel
            // 
            this.ProjectCaptionLabel.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Bold);
            this.ProjectCaptionLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.ProjectCaptionLabel.Name = "ProjectCaptionLabel";
            this.ProjectCaptionLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.ProjectCaptionLabel.SizeF = new System.Drawing.SizeF(106F, 44.37501F);
            this.ProjectCaptionLabel.StylePriority.UseFont = false;
            this.ProjectCaptionLabel.StylePriority.UsePadding = false;
            this.ProjectCaptionLabel.Text = "Project";
            // 
            // ProjectLabel
            // 
            this.ProjectLabel.DataBindings.AddRange(new DevExpress.XtraReports.UI.XRBinding[] {
            new DevExpress.XtraReports.UI.XRBinding("Text", null, "Reviews.ProjectName")});
            this.ProjectLabel.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Bold);
            this.ProjectLabel.LocationFloat = new DevExpress.Utils.PointFloat(106F, 0F);
            this.ProjectLabel.Name = "ProjectLabel";
            this.ProjectLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.ProjectLabel.SizeF = new System.Drawing.SizeF(605.9999F, 44.37501F);
            this.ProjectLabel.StylePriority.UseFont = false;
            this.ProjectLabel.StylePriority.UsePadding = false;
            this.ProjectLabel.StylePriority.UseTextAlignment = false;
            this.ProjectLabel.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            // 
            // ProjectGroupHeader
            // 
            this.ProjectGroupHeader.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.ProjectCaptionLabel,
            this.ProjectLabel});
            this.ProjectGroupHeader.GroupFields.AddRange(new DevExpress.XtraReports.UI.GroupField[] {
            new DevExpress.XtraReports.UI.GroupField("ProjectName", DevExpress.XtraReports.UI.XRColumnSortOrder.Ascending)});
            this.ProjectGroupHeader.HeightF = 44.37501F;
            this.ProjectGroupHeader.Level = 1;
            this.ProjectGroupHeader.Name = "ProjectGroupHeader";
            this.ProjectGroupHeader.BeforePrint += new System.Drawing.Printing.PrintEventHandler(this.ExpectedFiles_BeforePrint);
            // 
            // ReviewGroupFooter
            // 
            this.ReviewGroupFooter.Controls.AddRange(new DevExpress.XtraReports.UI.XRControl[] {
            this.ReviewBottomMarginLabel});
            this.ReviewGroupFooter.HeightF = 38.62501F;
            this.ReviewGroupFooter.Name = "ReviewGroupFooter";
            this.ReviewGroupFooter.PageBreak = DevExpress.XtraReports.UI.PageBreak.AfterBandExceptLastEntry;
            // 
            // ReviewBottomMarginLabel
            // 
            this.ReviewBottomMarginLabel.LocationFloat = new DevExpress.Utils.PointFloat(0F, 0F);
            this.ReviewBottomMarginLabel.Multiline = true;
            this.ReviewBottomMarginLabel.Name = "ReviewBottomMarginLabel";
            this.ReviewBottomMarginLabel.Padding = new DevExpress.XtraPrinting.PaddingInfo(0, 0, 0, 0, 100F);
            this.ReviewBottomMarginLabel.SizeF = new System.Drawing.SizeF(712F, 38.46297F);
            this.ReviewBottomMarginLabel.BeforePrint += new System.Drawing.Printing.PrintEventHandler(this.ReviewBottomMargin_BeforePrint);
            // 
            // CodeReviewDetailsReport
            // 
            this.Bands.AddRange(new DevExpress.XtraReports.UI.Band[] {
            this.TopMargin,
            this.BottomMargin,
            this.ReportHeader,
            this.Detail,
            this.ReviewGroupHeader,
            this.CurrentRow,
            this.CommentDetail,
            this.ProjectGroupHeader,
            this.ReviewGroupFooter});
            this.DataMember = "Reviews";
            this.DataSourceSchema = resources.GetString("$this.DataSourceSchema");
            this.Margins = new System.Drawing.Printing.Margins(77, 38, 77, 77);
            this.PageHeight = 1169;
            this.PageWidth = 827;
            this.PaperKind = System.Drawing.Printing.PaperKind.A4;
            this.Parameters.AddRange(new DevExpress.XtraReports.Parameters.Parameter[] {
            this.dateTimeParameter0,
            this.dateTimeParameter1});
            this.StyleSheet.AddRange(new DevExpress.XtraReports.UI.XRControlStyle[] {
            this.Title,
            this.FieldCaption,
            this.PageInfo,
            this.DataField});
            this.TextAlignment = DevExpress.XtraPrinting.TextAlignment.MiddleLeft;
            this.Version = "14.2";
            ((System.ComponentModel.ISupportInitialize)(this.CommentRichText)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }

        #endregion
	}
}
