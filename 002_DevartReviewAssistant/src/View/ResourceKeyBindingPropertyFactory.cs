/*
 * Registers an attached property whose value is treated as a resource key for another dependency
 * property. When the key is set on a FrameworkElement, the change callback calls
 * SetResourceReference, so the target property follows that resource the way DynamicResource does.
 * Setting the key to null sets the target property to null. On objects that are not
 * FrameworkElements the key is stored but has no effect.
 */
using System.Windows;

namespace Devart.ReviewAssistant.View
{
    public static class ResourceKeyBindingPropertyFactory
    {
        /// <summary>
        /// The attached property is named after the bound property, so
        /// FrameworkElement.StyleProperty with "Style" gives "StyleResourceKeyBinding". Each call
        /// performs a fresh registration, and WPF rejects a second registration of the same name
        /// for the same owner type.
        /// </summary>
        public static DependencyProperty CreateResourceKeyBindingProperty(DependencyProperty boundProperty,
                                                                          System.Type ownerClass)
        {
            // This local is captured by the change callback, which uses it to write the bound
            // property.
            DependencyProperty resourceKeyBindingProperty = boundProperty;
            return DependencyProperty.RegisterAttached($"{resourceKeyBindingProperty.Name}ResourceKeyBinding",
                                                       typeof (object), ownerClass,
                                                       new PropertyMetadata(null, (depObject, e) =>
                                                                                  {
                                                                                      var frameworkElement =
                                                                                          depObject as FrameworkElement;
                                                                                      // SetResourceReference exists only on
                                                                                      // FrameworkElement (and FrameworkContentElement), so
                                                                                      // other objects are skipped silently.
                                                                                      if (frameworkElement != null)
                                                                                      {
                                                                                          // A null key writes a local null value, which
                                                                                          // replaces any earlier resource reference instead of
                                                                                          // restoring the property's default.
                                                                                          if (e.NewValue == null)
                                                                                          {
                                                                                              frameworkElement.SetValue(
                                                                                                  resourceKeyBindingProperty,
                                                                                                  null);
                                                                                              return;
                                                                                          }
                                                                                          // The new key is looked up dynamically, so the
                                                                                          // property updates whenever the resource under that
                                                                                          // key is added or replaced further up the tree.
                                                                                          frameworkElement.
                                                                                              SetResourceReference
                                                                                              (
                                                                                              resourceKeyBindingProperty
                                                                                              , e.NewValue);
                                                                                      }
                                                                                  }));
        }
    }
}
