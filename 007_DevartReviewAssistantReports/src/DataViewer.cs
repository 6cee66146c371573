/*
 * Abstract base for report views that receives report parameters and data once at construction and
 * exposes them read-only. Subclasses supply showing, hiding, printing into a preview window,
 * resetting, filter editing and whether default settings apply.
 */
using Devart.ReviewAssistant.Contracts;
using DevExpress.Xpf.Printing;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Devart.ReviewAssistant.Reports
{
  public abstract class DataViewer : ViewModelBase
  {
    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "We use this field from XAML as Binding source.")]
    public abstract bool HasDefaultSettings { get; }
    private ReportParameters reportParameters;
    private ReportData reportData;
    public abstract void Show();
    public abstract void Hide();
    public abstract void Print(DocumentPreviewWindow previewWindow, string documentName);
    public abstract void Reset();
    public abstract void EditFilter();

    /// <summary>
    /// Both values are stored as given, with no null checks.
    /// </summary>
    protected DataViewer(ReportParameters reportParameters, ReportData reportData)
    {
      ReportParameters = reportParameters;
      ReportData = reportData;
    }

    /// <summary>
    /// The setter is private, so the parameters cannot be replaced after construction.
    /// </summary>
    public ReportParameters ReportParameters
    {
      get { return reportParameters; }
      private set { reportParameters = value; }
    }

    public ReportData ReportData
    {
      get { return reportData; }
      private set { reportData = value; }
    }
  }
}
