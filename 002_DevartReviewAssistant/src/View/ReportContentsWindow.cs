/*
 * Window that shows text in ContentTextBox through ErrorContent and closes from its button
 * handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
  public partial class ReportContentsWindow : Window
  {
    public ReportContentsWindow()
    {
      InitializeComponent();
      Loaded += OnLoaded;
    }

    public string ErrorContent 
    {
      get { return this.ContentTextBox.Text; }
      set { this.ContentTextBox.Text = value; }
    }

    private void OnLoaded(object sender, RoutedEventArgs args)
    {
      // Offsets the window 32 units right and down from its owner. Owner must be set before the
      // window loads, or these lines throw.
      Left = Owner.Left + 32;
      Top = Owner.Top + 32;
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
  }
}
