/*
 * Declares two attached properties, built by ResourceKeyBindingPropertyFactory with this class as
 * owner, that set Style and Image.Source from a resource key. It also provides the static Get/Set
 * accessors XAML uses for them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public static class ResourceKeyBindings
    {
        /// <summary>
        /// Registered as "StyleResourceKeyBinding"; setting it applies the style found under the
        /// given key.
        /// </summary>
        public static DependencyProperty StyleResourceKeyBindingProperty =
            ResourceKeyBindingPropertyFactory.CreateResourceKeyBindingProperty(
                FrameworkElement.StyleProperty, typeof (ResourceKeyBindings));

        /// <summary>
        /// Registered as "SourceResourceKeyBinding"; setting it targets Image.SourceProperty with
        /// the resource under the key.
        /// </summary>
        public static DependencyProperty SourceResourceKeyBindingProperty =
            ResourceKeyBindingPropertyFactory.CreateResourceKeyBindingProperty(
                Image.SourceProperty, typeof (ResourceKeyBindings));

        public static void SetStyleResourceKeyBinding(DependencyObject dp, object resourceKey)
        {
            dp.SetValue(StyleResourceKeyBindingProperty, resourceKey);
        }

        public static object GetStyleResourceKeyFBinding(DependencyObject dp)
        {
            return dp.GetValue(StyleResourceKeyBindingProperty);
        }

        public static void SetSourceResourceKeyBinding(DependencyObject dp, object resourceKey)
        {
            dp.SetValue(SourceResourceKeyBindingProperty, resourceKey);
        }

        public static object GetSourceResourceKeyBinding(DependencyObject dp)
        {
            return dp.GetValue(SourceResourceKeyBindingProperty);
        }
    }
}
