/*
 * Dialog asking whether to send an error report. The caller sets ErrorContent before showing it,
 * reads DialogResult to learn which button was pressed, then reads NeedRestart and
 * AddinitionalInfo from the check box and text box.
 */
namespace Devart.ReviewAssistant.View
{
    public partial class ErrorReportWindow
    {
        private string _errorContent;

        public ErrorReportWindow()
        {
            InitializeComponent();
        }

        public string ErrorContent
        {
            get
            {
                return _errorContent;
            }
            set
            {
                _errorContent = value;
            }
        }

        public bool NeedRestart
        {
            get
            {
                // IsChecked is a nullable bool, so an indeterminate (null) check box counts as no
                // restart.
                return restartCheckBox.IsChecked.HasValue ? restartCheckBox.IsChecked.Value : false;
            }
        }

        public string AddinitionalInfo
        {
            get
            {
                return additionalInfoBox.Text;
            }

        }

        private void LinkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // ErrorContent is handed to the child window here, so it must be set before the link
            // is clicked.
            ReportContentsWindow reportContentsWindow = new ReportContentsWindow()
            {
                Owner = this,
                ShowInTaskbar = false,
                ErrorContent = this.ErrorContent
            };
            DialogHelper.ShowDialog(reportContentsWindow, false);
        }

        private void SendReport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void DontSend_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
