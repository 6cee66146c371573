/*
 * The context names TfsRevisionProvider.GetRevisions understands, written from its caller: the
 * selection of Visual Studio's TFS History window.
 */
namespace Devart.ReviewAssistant.TeamFoundation
{
  public static class ReviewTextKeyWords
  {
    public const string SelectionContext = "Selection";
  }
}
