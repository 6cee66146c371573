/*
 * Routed event arguments with a settable Cancel flag, which starts false, so that handlers can
 * tell the code raising the event to stop.
 */
using System.Windows;

namespace Devart.ReviewAssistant.View
{
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        private bool cancel;

        public CancelRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
