/*
 * An action that is always enabled; it activates the board tool window with no activation
 * parameters and always reports success.
 */
namespace Devart.ReviewAssistant
{
	using Devart.ReviewAssistant.Common;
	using Devart.ReviewAssistant.Utils;

	public class ShowBoardAction : ActionBase
	{
		public ShowBoardAction()
		{
		}

		protected override bool GetEnabledInternal()
		{
			return true;
		}

		protected override bool PerformActionInternal(params object[] args)
		{
			GlobalServiceProvider.GetService<IToolWindowManager>().ActivateToolWindow(ToolWindowType.Board, null);
			return true;
		}
	}
}
