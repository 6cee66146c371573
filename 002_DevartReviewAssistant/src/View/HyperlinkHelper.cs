/*
 * Attached property that, once set to true on a TextBlock, re-enables the hyperlinks inside it.
 * Setting it subscribes one handler to the block's IsEnabledChanged and IsVisibleChanged. When
 * either turns true, a queued action sets IsEnabled on every loaded Hyperlink among the block's
 * direct inlines, provided the block itself is loaded, enabled and visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Devart.ReviewAssistant.View
{
    public static class HyperlinkHelper
    {
        #region FixEnabling

        public static readonly DependencyProperty FixEnablingProperty =
            DependencyProperty.RegisterAttached("FixEnabling",
            typeof(bool),
            typeof(HyperlinkHelper),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnFixEnablingPropertyChanged)));

        public static bool GetFixEnabling(DependencyObject obj)
        {
            return (bool)obj.GetValue(FixEnablingProperty);
        }

        public static void SetFixEnabling(DependencyObject obj, bool value)
        {
            obj.SetValue(FixEnablingProperty, value);
        }

        public static void OnFixEnablingPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if(textBlock == null)
                throw new ArgumentException("Sender is not TextBlock", "sender");

            // Only a change to true subscribes the handlers.
            if(((bool)e.NewValue))
                FixHyperlinkEnabling(textBlock);
        }

        public static void FixHyperlinkEnabling(TextBlock textBlock)
        {
            Action action = delegate
            {
                try
                {
                    if(textBlock.IsLoaded && textBlock.IsEnabled && textBlock.Visibility == Visibility.Visible)
                    {
                        // Only top-level inlines are checked, so a hyperlink nested inside a Span
                        // is not reached.
                        foreach(Inline inline in textBlock.Inlines)
                        {
                            Hyperlink hyperlink = inline as Hyperlink;
                            if(hyperlink != null && hyperlink.IsLoaded)
                                hyperlink.IsEnabled = true;
                        }
                    }

                }
                catch(Exception exception)
                {
                    // Failures go to the registered IOperationFailedProvider instead of escaping
                    // on the dispatcher.
                    Devart.ReviewAssistant.Common.GlobalServiceProvider.GetService<Devart.ReviewAssistant.Common.IOperationFailedProvider>().HandleException(exception);
                }
            };

            // One handler serves both events; a new value of true means the block just became
            // enabled or just became visible.
            DependencyPropertyChangedEventHandler onChanged = delegate(object senter, DependencyPropertyChangedEventArgs args)
            {
                try
                {
                    // Queued at Loaded priority so the action runs after higher-priority
                    // dispatcher work such as rendering, rather than inside the change
                    // notification.
                    if(args.NewValue is bool && ((bool)args.NewValue))
                        textBlock.Dispatcher.BeginInvoke(action, DispatcherPriority.Loaded);
                }
                catch(Exception exception)
                {
                    Devart.ReviewAssistant.Common.GlobalServiceProvider.GetService<Devart.ReviewAssistant.Common.IOperationFailedProvider>().HandleException(exception);
                }
            };

            textBlock.IsEnabledChanged += onChanged;
            textBlock.IsVisibleChanged += onChanged;
        }

        #endregion FixEnabling
    }
}
