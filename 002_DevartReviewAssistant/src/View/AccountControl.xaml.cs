using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
	/// <summary>
	/// Interaction logic for AccountControl.xaml
	/// </summary>
	public partial class AccountControl
	{
		public AccountControl()
		{
			InitializeComponent();
		}

	}
}
