/*
 * Preview model for the code review details report that saves by exporting under a fixed document
 * name, with no option dialog, and keeps the Open command disabled.
 */
using DevExpress.Xpf.Printing;

namespace Devart.ReviewAssistant.Reports
{
  public class CodeReviewDetailsReportPreviewModel : XtraReportPreviewModel
  {
    private CodeReviewDetailsReport report;
    
    public CodeReviewDetailsReportPreviewModel(CodeReviewDetailsReport report)
      : base(report)
    {
      this.report = report;
    }

    protected override void Save(object parameter)
    {
      // The export-options prompt is switched off only for this call and switched back on
      // afterwards, so other exports from the same printing system still prompt.
      report.PrintingSystem.ExportOptions.PrintPreview.ShowOptionsBeforeExport = false;
      base.Export("Published Review Details");
      report.PrintingSystem.ExportOptions.PrintPreview.ShowOptionsBeforeExport = true;
    }

    protected override bool CanOpen(object parameter)
    {
      // Returning false keeps the preview's Open command unavailable.
      return false;
    }
  }
}
