/*
 * Delays pushing a bound target value back to its source until the value has stopped changing for
 * a set interval. Releasing Return over the target pushes it at once. SetBinding forces the
 * binding to two-way with explicit updates, so only this class's timer and key handler ever call
 * UpdateSource.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

namespace Devart.ReviewAssistant.View
{
    public class DelayBinding
    {
        private readonly BindingExpressionBase _binding;
        private readonly DispatcherTimer _timer;
        private readonly DependencyPropertyDescriptor _descriptor;
        private readonly DependencyObject _target;

        /// <summary>
        /// The new instance is not stored by its creator. It stays reachable only through the
        /// handlers it registers on the target.
        /// </summary>
        protected DelayBinding(BindingExpressionBase bindingExpression,
            DependencyObject bindingTarget,
            DependencyProperty bindingTargetProperty,
            TimeSpan delay)
        {
            _binding = bindingExpression;


            _target = bindingTarget;
            _descriptor = DependencyPropertyDescriptor.FromProperty(bindingTargetProperty, bindingTarget.GetType());
            _descriptor.AddValueChanged(bindingTarget, OnTargetValueChanged);

            var targetElement = bindingTarget as FrameworkElement;
            if (targetElement != null)
            {
                targetElement.KeyUp += OnKeyUp;
                targetElement.Loaded += OnTargetLoaded;
                targetElement.Unloaded += OnTargetUnloaded;
            }

            _timer = new DispatcherTimer();
            _timer.Tick += SourceUpdater_Tick;
            _timer.Interval = delay;
        }

        public static object SetBinding(DependencyObject bindingTarget, DependencyProperty bindingTargetProperty, TimeSpan delay, Binding binding)
        {
            // These settings are written into the caller's Binding object, which WPF refuses to
            // change once that binding has been used.
            binding.Mode = BindingMode.TwoWay;
            binding.UpdateSourceTrigger = UpdateSourceTrigger.Explicit;

            var bindingExpression = BindingOperations.SetBinding(bindingTarget, bindingTargetProperty, binding);

            new DelayBinding(bindingExpression, bindingTarget, bindingTargetProperty, delay);

            return bindingTarget.GetValue(bindingTargetProperty);
        }

        private void OnTargetLoaded(object sender, RoutedEventArgs e)
        {
            _descriptor.RemoveValueChanged(_target, OnTargetValueChanged);
            _descriptor.AddValueChanged(_target, OnTargetValueChanged);
        }

        private void OnTargetUnloaded(object sender, RoutedEventArgs e)
        {
            _descriptor.RemoveValueChanged(_target, OnTargetValueChanged);
        }

        private void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Return)
                return;

            _timer.Stop();
            _binding.UpdateSource();
        }

        private void OnTargetValueChanged(object sender, EventArgs e)
        {
            // Restarting the timer on every change debounces input. With a 500 ms delay and edits
            // at 0, 200 and 400 ms, the source updates once, at 900 ms.
            _timer.Stop();
            _timer.Start();
        }

        private void SourceUpdater_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each pause produce a single update instead of one per interval.
            _timer.Stop();
            _binding.UpdateSource();
        }
    }
}
