/*
 * Turns its Binding-like properties into a one-way Binding, then wraps that Binding in a
 * MultiBinding whose first child binds to the target element itself. The user's Converter,
 * ConverterParameter and StringFormat are not set on either binding. They are handed to a
 * ResourceLookupConverter, which receives both values. ProvideValue must rebuild everything on
 * each call, since the properties set in XAML are only read there.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Devart.ReviewAssistant.View
{
    public class ResourceKeyBindingExtension : MarkupExtension
    {
        [DefaultValue("")]
        public object AsyncState { get; set; }

        [DefaultValue(false)]
        public bool BindsDirectlyToSource { get; set; }

        [DefaultValue("")]
        public IValueConverter Converter { get; set; }

        [DefaultValue("")]
        [TypeConverter(typeof(CultureInfoIetfLanguageTagConverter))]
        public CultureInfo ConverterCulture { get; set; }

        [DefaultValue("")]
        public object ConverterParameter { get; set; }

        [DefaultValue("")]
        public string ElementName { get; set; }

        [DefaultValue("")]
        public PropertyPath Path { get; set; }

        [DefaultValue("")]
        public RelativeSource RelativeSource { get; set; }

        [DefaultValue("")]
        public object Source { get; set; }

        [DefaultValue("")]
        public string XPath { get; set; }

        [DefaultValue("")]
        public string StringFormat { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Only the path and source settings are copied into the Binding, and Mode is fixed to
            // OneWay, so the result never writes back to the source.
            var path = new Binding
                      {
                          BindsDirectlyToSource = BindsDirectlyToSource,
                          Mode = BindingMode.OneWay,
                          Path = Path,
                          XPath = XPath
                      };

            // At most one source kind is applied, checked in the order ElementName,
            // RelativeSource, Source. Later ones are ignored when several are set. With none set,
            // the binding falls back to the element's DataContext.
            if (ElementName != null)
            {
                path.ElementName = ElementName;
            }
            else if (RelativeSource != null)
            {
                path.RelativeSource = RelativeSource;
            }
            else if (Source != null)
            {
                path.Source = Source;
            }

            // A Self binding, so the converter is given the target element along with the bound
            // value.
            var thisElementBinding = new Binding
                                     {
                                         RelativeSource = new RelativeSource(RelativeSourceMode.Self)
                                     };

            var converter = new ResourceLookupConverter();
            converter.SetValueConverter(Converter);
            converter.SetConverterParameter(ConverterParameter);
            converter.SetFormatString(StringFormat);

            // Order matters here: the converter receives the element at index 0 and the bound
            // source value at index 1.
            var multiBinding = new MultiBinding
                               {
                                   Bindings = { thisElementBinding, path },
                                   Converter = converter,
                                   ConverterCulture = ConverterCulture
                               };

            // Delegating to MultiBinding.ProvideValue gives the target whatever that MultiBinding
            // would supply if it were written directly in XAML.
            return multiBinding.ProvideValue(serviceProvider);
        }
    }
}
