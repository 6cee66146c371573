/*
 * Attaches one MarkersManager to each new document text view, kept in the view's property bag,
 * then raises a static event whose subscribers are added and removed with lock-free
 * compare-and-swap loops. Nothing happens on unsupported IDEs, and exceptions during setup go to
 * an error handler instead of propagating.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace Devart.ReviewAssistant
{
  [Export(typeof(IWpfTextViewCreationListener))]
  [ContentType("text")]
  [TextViewRole("DOCUMENT")]
  internal sealed class MarkersFactory : IWpfTextViewCreationListener
  {
    /// <summary>
    /// Exported layer the markers are drawn on, ordered above the text and below squiggles.
    /// </summary>
    [ Export(typeof(AdornmentLayerDefinition)) ]
    [ Name("ReviewAssistantMarkersLayer") ]
    [ Order(Before = "Squiggle", After = "Text") ]
    [ TextViewRole("DOCUMENT") ]
    public AdornmentLayerDefinition editorAdornmentLayer = null;

    private static EventHandler textViewCreated;

    public static void AddTextViewCreatedHandler(EventHandler value)
    {
      EventHandler a = textViewCreated;
      EventHandler b;
      do
      {
        b = a;
        EventHandler c = (EventHandler)Delegate.Combine(b, value);
        // If another thread changed the delegate after it was read, the swap fails and the loop
        // retries with the new value, so no subscription is lost.
        a = Interlocked.CompareExchange(ref textViewCreated, c, b);
      } while (a != b);
    }

    public static void RemoveTextViewCreatedHandler(EventHandler value)
    {
      EventHandler a = textViewCreated;
      EventHandler b;
      do
      {
        b = a;
        EventHandler c = (EventHandler)Delegate.Remove(b, value);
        a = Interlocked.CompareExchange(ref textViewCreated, c, b);
      } while (a != b);
    }

    [Import(typeof(Microsoft.VisualStudio.Shell.SVsServiceProvider))]
    private IServiceProvider ServiceProvider { get; set; }

    private MarkersManager GetMarkersManager(IWpfTextView textView)
    {
      // Creates the manager only on the first request; later calls for the same view return that
      // instance.
      return textView.Properties.GetOrCreateSingletonProperty(() => new MarkersManager(ServiceProvider, textView));
    }

    public void TextViewCreated(IWpfTextView textView)
    {
      if (!VsUtils.IsSupportedIDE)
        return;

      try {
        GetMarkersManager(textView);
        if (textViewCreated != null)
          textViewCreated(textView, EventArgs.Empty);
      }
      catch (Exception e)
      {
        VsOperationFailedProvider.HandleException(e, ResourceStringLoader.DecodeString(-128139141));
      }
    }
  }
}
