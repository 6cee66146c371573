/*
 * Builds a plain-text report of an exception and, recursively, of each of its inner exceptions.
 * GetExceptionInfo creates a StringBuilder and hands it to GenerateExceptionInfo. That method
 * appends one block per exception: the fixed properties, any Data entries, every other public
 * non-indexed property found by reflection, and then the stack trace. All blocks go into the same
 * builder, so the outermost exception comes first.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text;

using Devart.Common.Properties;

namespace Devart.Common
{
  /// <summary>
  /// Class for generating information about exceptions.
  /// </summary>
  public static class ExceptionInfoGenerator
  {
    #region Fields

    /// <summary>
    /// Property names that GenerateExceptionInfo already writes explicitly, prints through Data or
    /// follows by recursion; the reflection loop skips them so they are not printed twice.
    /// </summary>
    static readonly string[] callQueueFields = new string[] {"StackTrace", "TargetSite", "InnerException",
                              "Data", "HelpLink", "Source", "Message"};

    #endregion

    #region Public methods

    /// <summary>
    /// Returns formatted information about an exception
    /// </summary>
    /// <param name="ex">exception</param>
    /// <returns>Information about an exception</returns>
    public static string GetExceptionInfo(this Exception ex)
    {
      StringBuilder exceptionInfo = new StringBuilder();
      GenerateExceptionInfo(exceptionInfo, ex);
      return exceptionInfo.ToString();
    }

    /// <summary>
    /// Generates information about an exception
    /// </summary>
    /// <param name="text">StringBuilder into which data will be appended</param>
    /// <param name="exception">exception</param>
    public static void GenerateExceptionInfo(StringBuilder text, Exception exception)
    {
      // Ends the recursion after the innermost exception; for a null argument nothing is appended
      // at all, so GetExceptionInfo(null) returns an empty string.
      if (exception == null)
        return;

      text.AppendLine();
      text.Append(Strings.Message);
      text.Append(exception.Message);

      text.AppendLine();
      text.Append(Strings.Source);
      text.Append(exception.Source);
      text.AppendLine();
      text.Append(Strings.TargetSite);
      text.Append((exception.TargetSite == null) ? string.Empty : exception.TargetSite.ToString());
      text.AppendLine();
      text.Append(Strings.HelpLink);
      text.Append(exception.HelpLink);
      text.AppendLine();
      text.Append(Strings.ExceptionType);
      text.Append(exception.GetType().ToString());
      text.AppendLine();

      // Data keys, values and property getters can throw; the empty catch drops the rest of this
      // section but keeps what was already appended, and the stack trace and inner exceptions are
      // still written.
      try
      {
        if (exception.Data.Count > 0)
        {
          text.Append(Strings.AdditionalData);
          text.AppendLine();
          foreach (object objKey in exception.Data.Keys)
          {
            text.Append(Strings.Key);
            text.Append(objKey.ToString());
            text.Append(Strings.Value);
            var data = exception.Data[objKey];
            text.AppendLine((data != null) ? data.ToString() : Strings.VNull);
          }
        }

        foreach (PropertyInfo field in exception.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
        {
          if (Array.IndexOf(callQueueFields, field.Name) < 0)
          {
            // Indexed properties are skipped because GetValue with a null index array cannot read
            // them.
            ParameterInfo[] parameters = field.GetIndexParameters();
            if (parameters == null || parameters.Length == 0)
            {
              text.Append(field.Name);
              text.Append(Strings.Value);
              var fieldValue = field.GetValue((object)exception, (object[])null);
              text.AppendLine((fieldValue != null) ? fieldValue.ToString() : Strings.VNull);
            }
          }
        }
      }
      catch { }

      string stackTrace = exception.StackTrace;
      // Rewrites the line breaks in the trace, replacing each Strings.CrLf with Strings.PlusCrLf
      // and then removing every Strings.lastPlusCrLf; a null or empty trace skips this and adds
      // nothing after the header.
      if (!string.IsNullOrEmpty(stackTrace))
      {
        stackTrace = stackTrace.Replace(Strings.CrLf, Strings.PlusCrLf);
        stackTrace = stackTrace.Replace(Strings.lastPlusCrLf, string.Empty);
      }

      text.Append(Strings.StackTrace);
      text.Append(Environment.NewLine);
      text.Append(stackTrace);
      text.Append(Environment.NewLine);

      // Recurses with the same builder, so the inner exception's block follows this one and starts
      // with its own blank line.
      GenerateExceptionInfo(text, exception.InnerException);
    }
    #endregion
  }
}
