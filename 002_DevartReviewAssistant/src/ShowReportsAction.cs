/*
 * An action that is always enabled; it activates the reports tool window with no activation
 * parameters and always reports success.
 */
namespace Devart.ReviewAssistant
{
	using Devart.ReviewAssistant.Common;
	using Devart.ReviewAssistant.Utils;

	public class ShowReportsAction : ActionBase
	{
		public ShowReportsAction()
		{
		}

		protected override bool GetEnabledInternal()
		{
			return true;
		}

		protected override bool PerformActionInternal(params object[] args)
		{
			GlobalServiceProvider.GetService<IToolWindowManager>().ActivateToolWindow(ToolWindowType.Reports, null);
			return true;
		}
	}
}
