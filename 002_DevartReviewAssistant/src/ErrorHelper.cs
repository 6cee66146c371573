/*
 * Turns operation results and validation errors into message window calls, choosing the caption
 * and the icon.
 */
using System.Collections.Generic;
using System.Text;

using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
  public class ErrorHelper
  {
    public ErrorHelper()
    {
    }

    /// <summary>
    /// The brief text becomes the caption and the status picks the icon. An Ok result shows
    /// nothing, OkDominatedByError is informational, and any status not listed gets the error icon.
    /// </summary>
    public static void ShowConnectionError(OperationResult operationResult)
    {
      string caption = operationResult.GetBriefText();
      MessageIconType iconType;
      switch (operationResult.Status)
      {
        case OperationResultStatus.OkDominatedByError:
          iconType = MessageIconType.ConnectionInformation;
          break;
        case OperationResultStatus.ConnectionNotAvailable:
        case OperationResultStatus.AlreadyUpdating:
        case OperationResultStatus.ErrorInTransaction:
        case OperationResultStatus.ClientUpdateNeeded:
          iconType = MessageIconType.ConnectionRestricted;
          break;
        case OperationResultStatus.CommunicationError:
          iconType = MessageIconType.ConnectionError;
          break;
        case OperationResultStatus.Ok:
          return;
        default:
          iconType = MessageIconType.ConnectionError;
          break;
      }

      MessageWindow.Show(caption, iconType, operationResult.Message);
    }

    /// <summary>
    /// With one argument the caption is fixed to Error and the icon is a warning, unlike the
    /// two-argument form, which uses the error icon.
    /// </summary>
    public static void ShowError(string additionalInfo)
    {
      MessageWindow.Show("Error", MessageIconType.Warning, additionalInfo);
    }

    public static void ShowError(string message, string additionalInfo)
    {
      MessageWindow.Show(message, MessageIconType.Error, additionalInfo);
    }

    public static void ShowError(EntityViewModelError error)
    {
      ShowErrors(new EntityViewModelError[] { error });
    }

    public static void ShowErrors(IList<EntityViewModelError> errors)
    {
      // An empty list shows no window; otherwise the messages are joined one per line into a
      // single window.
      if (errors.Count > 0)
      {
        StringBuilder sb = new StringBuilder();
        foreach (EntityViewModelError error in errors)
          sb.AppendLine(error.Message);

        ShowError(sb.ToString());
      }
    }
  }
}
