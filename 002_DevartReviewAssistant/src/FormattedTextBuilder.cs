/*
 * Fills a WPF TextBlock with runs built from the per-character styles that
 * TextHelper.GetCharStyles returns, turning hyperlink-styled spans into clickable links.
 * Characters styled Ignore are removed first. Each stretch of characters with the same style then
 * becomes one Run. Clicking a link opens web links through the shell. For links in the review URI
 * scheme, it registers the parser and hands the URI to ReviewUriHandler.
 */
using Devart.ReviewAssistant.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Devart.ReviewAssistant
{
  static class FormattedTextBuilder
  {
    public static void SetFormattedText(TextBlock tb, string text)
    {
      // Cleared first, so null or empty text leaves the block empty.
      tb.Inlines.Clear();

      if (string.IsNullOrEmpty(text))
        return;

      List<FormattedTextStyles> styles = TextHelper.GetCharStyles(text);
      List<char> chars = new List<char>(text.ToCharArray());
      // Walks backwards so that removals don't shift indexes still to be checked; styles and chars
      // stay aligned by index.
      for (int i = styles.Count - 1; i >= 0; --i)
        if (styles[i] == FormattedTextStyles.Ignore)
        {
          styles.RemoveAt(i);
          chars.RemoveAt(i);
        }
      text = new string(chars.ToArray());

      if (styles.Count > 0)
      {
        FormattedTextStyles lastStyle = styles[0];
        int lastStyleIndex = 0;

        // Runs one step past the end with a sentinel Ignore style, which never equals a kept
        // style, so the last span is flushed. For example, styles [N,N,H,H] emit one run at pos 2
        // and another at pos 4.
        for (int pos = 1; pos < styles.Count + 1; ++pos)
        {
          FormattedTextStyles currentStyle = pos < styles.Count ? styles[pos] : FormattedTextStyles.Ignore;
          if (currentStyle != lastStyle)
          {
            Run run = new Run(text.Substring(lastStyleIndex, pos - lastStyleIndex));
            if (lastStyle == FormattedTextStyles.Hyperlink)
            {
              // If the span is not a valid absolute URI, the Uri constructor throws and the span
              // is shown as plain text.
              try
              {
                Uri uri = new Uri(run.Text);
                Hyperlink link = new Hyperlink(run);
                link.NavigateUri = uri;
                link.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(link_RequestNavigate);
                tb.Inlines.Add(link);
              }
              catch
              {
                tb.Inlines.Add(run);
              }
            }
            else
            {
              tb.Inlines.Add(run);
            }

            lastStyleIndex = pos;
            lastStyle = currentStyle;
          }
        }
      }
    }

    private static void link_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
      bool isUrlLink = false;
      try
      {
        // Links outside the review scheme open only for http, https or mailto; any other scheme
        // shows a warning.
        isUrlLink = e.Uri.Scheme != ReviewUriParser.Scheme;
        if (isUrlLink)
        {
          if (IsWebLink(e.Uri))
            System.Diagnostics.Process.Start(e.Uri.ToString());
          else
            View.MessageWindow.Show("You can not open link", View.MessageIconType.Warning, e.Uri.ToString());
        }
        else
        {
          ReviewUriParser.Register();
          ReviewUriHandler.NavigateToUri(e.Uri);
        }
      }
      catch (Exception ex)
      {
        // If the scheme check itself threw, isUrlLink is still false, so that error goes to the
        // operation-failed handler.
        if (isUrlLink)
          View.MessageWindow.Show("You can not open link", View.MessageIconType.Warning, ex.Message);
        else
          GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, Resources.Strings.FailedToOpenLink);
      }
    }

    private static bool IsWebLink(Uri uri)
    {
      return uri != null && uri.IsAbsoluteUri &&
        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto);
    }
  }
}
