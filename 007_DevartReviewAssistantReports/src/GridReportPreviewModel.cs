/*
 * Adapts the link preview model so that Save exports the link's document straight to PDF with no
 * options dialog, and the open command is never available.
 */
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Printing.Native;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.Reports {
    public class GridReportPreviewModel : LinkPreviewModel {
        public GridReportPreviewModel(LinkBase link) : base(link) {}

        protected override void Save(object parameter) {
            if(Link != null) {
                // The options dialog is turned off only for this export and switched back on
                // afterwards, so other exports from the same printing system still show it.
                Link.PrintingSystem.ExportOptions.PrintPreview.ShowOptionsBeforeExport = false;
                Export(NativeItemKindsFactory.Instance.PdfFileItem);
                Link.PrintingSystem.ExportOptions.PrintPreview.ShowOptionsBeforeExport = true;
            }
        }

        protected override bool CanOpen(object parameter) {
            return false;
        }
    }
}
