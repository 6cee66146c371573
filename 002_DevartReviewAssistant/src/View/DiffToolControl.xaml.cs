/*
 * Lets the user pick an executable for the third-party comparison command of a DiffToolViewModel
 * data context. The picker starts from the current value, and only a confirmed choice is written
 * back.
 */
using System.Windows;


namespace Devart.ReviewAssistant.View
{
    public partial class DiffToolControl : DisposableControl
    {

        public DiffToolControl()
        {
            InitializeComponent();
        }

        private void ComparisonToolCommandClick(object sender, RoutedEventArgs e)
        {
            DiffToolViewModel model = DataContext as DiffToolViewModel;
            if (model == null)
                return;

            var filePath = model.ThirdPartyComparisonCommand;
            if (DialogHelper.SelectExecutableFile(ref filePath))
            {
                model.ThirdPartyComparisonCommand = filePath;
            }
        }
    }
}
