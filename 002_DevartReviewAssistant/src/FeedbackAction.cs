/*
 * Always-enabled action that first runs an update check, then opens the product's feedback link
 * and returns true.
 */
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
  public class FeedbackAction : ActionBase
  {
    public FeedbackAction()
    {
    }

    protected override bool GetEnabledInternal()
    {
      return true;
    }

    protected override bool PerformActionInternal(params object[] args)
    {
      Updater.CheckUpdate();
      MiscUtils.OpenLink(ProductInfo.Instance.FeedbackLink);
      return true;
    }
  }
}
