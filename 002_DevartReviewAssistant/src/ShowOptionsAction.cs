/*
 * An action that is always enabled and opens the options tool window. A Type passed as the first
 * argument selects the sub-page; a missing or non-Type argument passes null instead. It always
 * reports success.
 */
namespace Devart.ReviewAssistant
{
	using System;

	using Devart.ReviewAssistant.Common;
	using Devart.ReviewAssistant.Store;
	using Devart.ReviewAssistant.Utils;
	using Devart.ReviewAssistant.View;

	public class ShowOptionsAction : ActionBase
	{
		public ShowOptionsAction()
		{
		}

		protected override bool GetEnabledInternal()
		{
			return true;
		}

		protected override bool PerformActionInternal(params object[] args)
		{
			Type subPageType = null;
			if (args != null && args.Length > 0)
			{
				subPageType = args[0] as Type;
			}

			GlobalServiceProvider.GetService<IToolWindowManager>().ActivateToolWindow(ToolWindowType.Options, new TabWindowActivationParams(subPageType));
			return true;
		}
	}
}
