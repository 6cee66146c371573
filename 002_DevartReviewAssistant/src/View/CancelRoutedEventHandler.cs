/*
 * Handler signature for routed events whose arguments are CancelRoutedEventArgs.
 */
using System.Windows;

namespace Devart.ReviewAssistant.View
{
	public delegate void CancelRoutedEventHandler(object sender, CancelRoutedEventArgs e);
}
