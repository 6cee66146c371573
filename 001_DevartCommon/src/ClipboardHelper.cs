/*
 * Copies text to the clipboard; null or empty text is ignored.
 */
using System;
using System.Windows.Forms;

namespace Devart.Common {
    public static class ClipboardHelper {
        public static void SetDataToClipboard(string text) {
            if (!String.IsNullOrEmpty(text)) {
                try {
                    // An ExternalException from the clipboard is dropped silently. A
                    // ThreadStateException, raised when the thread is not single-threaded
                    // apartment, is logged.
                    Clipboard.SetText(text);
                }
                catch (System.Runtime.InteropServices.ExternalException) {
                }
                catch (System.Threading.ThreadStateException e) {
                    Tracer.WriteError(e);
                }
            }
        }
    }
}
