/*
 * A Button that carries a Color dependency property defaulting to black, registered under a name
 * that StringResolver resolves at runtime.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BehaviorHelpers
{
	internal sealed class ColorButton : Button
	{
		public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
			StringResolver.GetString(1489247749), typeof(Color), typeof(ColorButton),
			new UIPropertyMetadata(Colors.Black));

		public Color Color
		{
			get { return (Color)GetValue(ColorProperty); }
			set { SetValue(ColorProperty, value); }
		}
	}
}
