/*
 * Names and command-line tokens this assembly uses, written from their callers.
 * RocketsKey is the adornment layer that MarkersFactory exports; the border styles are the marker format
 * definitions of Format.cs and ReviewAssistantNormalCommentFormat.cs; the comparer tokens are what
 * VsDiffExecutor.ShowDiff replaces before its string.Format(args, basePath, newPath, baseTitle, newTitle).
 */
namespace Devart.ReviewAssistant
{
  internal static class Constants
  {
    // MarkersFactory: [Name("ReviewAssistantMarkersLayer")] AdornmentLayerDefinition
    public const string RocketsKey = "ReviewAssistantMarkersLayer";

    // Property of the diff window frame that says whether the comparison was modified.
    public const string WindowsFrameIsDirtyProperty = "IsDirty";

    // Third-party comparer: tokens of its argument string ({ORIGINAL}/{MODIFIED} are turned into these first).
    public const string ComparerBaseFilePathToken = "#_ORIGINAL_#";
    public const string ComparerNewFilePathToken = "#_MODIFIED_#";
    public const string ComparerTitleBaseFileToken = "#_ORIGINAL_TITLE_#";
    public const string ComparerTitleNewFileToken = "#_MODIFIED_TITLE_#";

    // The same tokens as format items of ShowDiff's string.Format.
    public const string CodeComparerBaseFilePathToken = "{0}";
    public const string CodeComparerNewFilePathToken = "{1}";
    public const string CodeComparerTitleBaseFileToken = "{2}";
    public const string CodeComparerTitleNewFileToken = "{3}";

    public const string DefaultComparerParameters = ComparerBaseFilePathToken + " " + ComparerNewFilePathToken;
  }

  internal static class Const
  {
    public const string CommentTagNormalBorderStyle = "MarkerFormatDefinition/ReviewAssistantNormalComment";
    public const string CommentTagHasDefectBorderStyle = "MarkerFormatDefinition/ReviewAssistantDefectComment";
    public const string CommentTagClosedBorderStyle = "MarkerFormatDefinition/ReviewAssistantFixedComment";
  }

  internal static class ReservedStrings
  {
    public const string DevEnvExeName = "devenv.exe";
  }

  internal static class Enumerators
  {
    // Indexes of the tool windows' images in the VSPackage bitmap strip (BitmapResourceID 300 + suffix); the Board is 0.
    internal static class Type
    {
      public const int Options = 1;
      public const int Reports = 2;
    }
  }
}
