/*
 * Fills an embedded HTML message template with named values for a given message kind.
 * RenderTemplate loads the template through GetTemplate, which reads the assembly resource whose
 * name comes from GetTemplateName and keeps it in a static cache. It then replaces every $name$ or
 * $name|X$ marker with its value. The suffix letter picks raw output or Wrap, which HTML-encodes
 * the value and turns its lines into paragraphs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;


public static class TemplateRenderer
{
  private static readonly Dictionary<FormatKind, string> CachedTemplates = new Dictionary<FormatKind, string>();
  /// <summary>
  /// Matches a $-delimited token without spaces or inner $, optionally ending in |T or |A; any
  /// other suffix is still matched because '|' is allowed in the name part.
  /// </summary>
  private static readonly Regex TagsRegex = new Regex(@"\$[^\$\s]+(\|[TA])?\$");

  public static string RenderTemplate(FormatKind messageType, Dictionary<string, string> tagsValues)
  {
    Dictionary<string, string> tags = tagsValues;

    return TemplateRenderer.TagsRegex.Replace(TemplateRenderer.GetTemplate(messageType), delegate (Match m)
    {
      string tag = m.Value;
      // A marker is replaced only if its name is a key in the dictionary; otherwise the original
      // text, dollars included, stays in the output.
      if (tag.Length > 2 && tag[0] == '$' && tag[tag.Length - 1] == '$')
      {
        tag = tag.Substring(1, tag.Length - 2);

        int pipeIndex = tag.IndexOf('|');
        char wrap = 'T';
        // The suffix is read only when '|' is neither first nor last, so "$Name|T$" gives name
        // "Name" and mode 'T', while a bare "$Name$" keeps the default 'T'.
        if (pipeIndex > 0 && pipeIndex < tag.Length - 1)
        {
          wrap = Char.ToUpperInvariant(tag[pipeIndex + 1]);
          tag = tag.Substring(0, pipeIndex);
        }

        string tagValue;
        if (tags.TryGetValue(tag, out tagValue))
        {
          switch (wrap)
          {
            case 'H':
              // Mode 'H' inserts the value without encoding.
              return tagValue;

            case 'A':
              return Wrap(tagValue, true);

            case 'T':
              return Wrap(tagValue, false);
          }
        }
      }

      return m.Value;
    });
  }

  private static string Wrap(string value, bool togglable)
  {
    value = WebUtility.HtmlEncode(value);

    // Blank lines vanish because empty entries are removed; "a\r\n\r\nb" becomes "a<p>b", since
    // the tag goes only between paragraphs, and an empty value gives an empty string.
    string[] paragraphs = value.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
    return String.Join(togglable ? "<p class='rae-review-elt-collapsible rae-collapsed'>" : "<p>", paragraphs);
  }

  private static string GetTemplateName(FormatKind messageType)
  {
    switch (messageType)
    {
      case FormatKind.NewReviewCreated:
        return "NewReviewCreated";
      case FormatKind.IsMyTurn:
        return "IsMyTurn";
      case FormatKind.ReviewerRejectedFix:
        return "ReviewerRejectedFix";
      case FormatKind.ReviewerApprovedFix:
        return "ReviewerApprovedFix";
      case FormatKind.ReviewerDeadlineChanged:
        return "ReviewerDeadlineChanged";
      case FormatKind.ReviewFixed:
        return "ReviewFixed";
      case FormatKind.ReviewRejectedByModerator:
        return "ReviewRejectedByModerator";
      case FormatKind.ReviewResolved:
        return "ReviewResolved";
      case FormatKind.ReviewCompleted:
        return "ReviewCompleted";
      case FormatKind.Json:
        return "Json";
      case FormatKind.ReviewNotification:
        return "ReviewNotification";
      case FormatKind.CommentNotification:
        return "CommentNotification";
      case FormatKind.Dummy:
        return "Dummy";
      case FormatKind.DotSeparatorStyle:
        return "DotSeparatorStyle";
      case FormatKind.Body:
        return "Body";
      case FormatKind.Property:
        return "Property";
      case FormatKind.KeyValue:
        return "KeyValue";
      default:
        throw new InvalidOperationException("Unknown template");
    }
  }

  private static string GetTemplate(FormatKind messageType)
  {
    string template;
    // The first call for a kind reads the resource once; later calls return the cached text.
    lock (CachedTemplates)
    if (!CachedTemplates.TryGetValue(messageType, out template))
    {
      using (Stream resourceStream =
        Assembly.GetExecutingAssembly().GetManifestResourceStream(
        "Devart.ReviewAssistant.Server.Resources.MessageTemplates." +
        GetTemplateName(messageType) + ".htm"))
      {
        using (StreamReader streamReader = new StreamReader(resourceStream))
        {
          template = streamReader.ReadToEnd();
          CachedTemplates[messageType] = template;
        }
      }
    }

    return template;
  }
}
