/*
 * Activates a tool window chosen either by one of the enum kinds below or by its control's type,
 * passing activation parameters.
 */
using Devart.ReviewAssistant.Utils;

namespace Devart.ReviewAssistant
{
	public interface IToolWindowManager
	{
		void ActivateToolWindow(
			ToolWindowType toolWindowType,
			WindowActivationParams activationParams);

		void ActivateToolWindow(
			System.Type toolControlType,
			WindowActivationParams activationParams);
	}

	public enum ToolWindowType
	{
		Options,
		Board,
		Reports,
	}
}
