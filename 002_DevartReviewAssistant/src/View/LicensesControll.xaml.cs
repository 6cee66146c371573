/*
 * Loads the XAML-defined content and holds no code-behind logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public partial class LicensesControl : DisposableControl
    {
        public LicensesControl()
        {
            InitializeComponent();
        }
    }
}
