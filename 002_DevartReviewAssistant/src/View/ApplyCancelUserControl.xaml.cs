using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View {
	/// <summary>
	/// Interaction logic for ApplyCancelUserControl.xaml
	/// </summary>
	public partial class ApplyCancelUserControl : UserControl {
		public ApplyCancelUserControl() {
			this.InitializeComponent();
		}
	}
}
