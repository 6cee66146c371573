/*
 * Code-behind for the about dialog: one button closes the window, and the others open the forum,
 * support and product pages taken from ProductInfo.
 */
using System.Windows;

namespace Devart.ReviewAssistant.View
{
	/// <summary>
	/// Interaction logic for AboutDialog.xaml
	/// </summary>
	public partial class AboutDialog
	{

		public AboutDialog()
		{
			InitializeComponent();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void ForumPage_Click(object sender, RoutedEventArgs e)
		{
			MiscUtils.OpenLink(ProductInfo.Instance.ForumPage);
		}

		private void SupportPage_Click(object sender, RoutedEventArgs e)
		{
			MiscUtils.OpenLink(ProductInfo.Instance.SupportPage);
		}

		private void ProductPage_Click(object sender, RoutedEventArgs e)
		{
			MiscUtils.OpenLink(ProductInfo.Instance.ProductPage);
		}
	}
}
