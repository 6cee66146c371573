/*
 * Texts of the check-in policy CodeMustBeReviewedPolicy, under the method names the policy calls.
 * The resources behind them are not in the repository; the texts are written from the names. The
 * policy tells its failures apart by comparing a failure's message with these texts, so each method
 * returns one fixed text.
 */
namespace Devart.ReviewAssistant.TeamFoundation
{
  public static class ResourceAccessor
  {
    public static string CodeMustBeReviewedPolicyType()
    {
      return "Code Must Be Reviewed (Review Assistant)";
    }

    public static string CodeMustBeReviewedPolicyTypeDescription()
    {
      return "Requires the changes being checked in to be reviewed and accepted in Review Assistant.";
    }

    public static string CodeMustBeReviewedPolicyDescription()
    {
      return "The changes must be reviewed and accepted in Review Assistant before they are checked in.";
    }

    public static string CodeMustBeReviewedPolicyInstallationInstructions()
    {
      return "Install Review Assistant and connect it to the review server.";
    }

    public static string CodeMustBeReviewedPolicyMessageNotInstalled()
    {
      return "Review Assistant is not installed or is not connected to the review server.";
    }

    public static string CodeMustBeReviewedPolicyMessageNotApproved()
    {
      return "The review of these changes is not accepted yet. Activate this message to open the review.";
    }

    public static string CodeMustBeReviewedPolicyMessageNotIntegrated()
    {
      return "These changes have not been reviewed. Activate this message to create a review of them.";
    }

    public static string CodeMustBeReviewedPolicyMessageNotInProject()
    {
      return "These changes are not in a repository of a Review Assistant project.";
    }

    public static string CodeMustBeReviewedPolicyAlreadyActivated()
    {
      return "A review of these changes has already been created.";
    }

    public static string CodeMustBeReviewedPolicyMessageCannotCreateReview()
    {
      return "Cannot create a review: the changes are not in a TFS repository of a Review Assistant project you can write to.";
    }

    public static string CodeMustBeReviewedPolicyMessageReviewNotCreated()
    {
      return "The review was not created.";
    }
  }
}
