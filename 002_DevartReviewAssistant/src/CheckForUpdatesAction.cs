/*
 * Action that is always enabled; performing it starts a manual update check and reports success.
 */
namespace Devart.ReviewAssistant
{
  public class CheckForUpdatesAction : ActionBase
  {
    public CheckForUpdatesAction()
    {}

    protected override bool GetEnabledInternal()
    {
      return true;
    }

    protected override bool PerformActionInternal(params object[] args)
    {
      Updater.CheckUpdate(manual: true);
      return true;
    }
  }
}
