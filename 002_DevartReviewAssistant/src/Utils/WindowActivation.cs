/*
 * Parameter objects for window activation; the tab variant carries a tab page control Type, which
 * is set only through its constructor.
 */
using System;

using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant.Utils
{
	public abstract class WindowActivationParams
	{
		protected WindowActivationParams()
		{
		}
	}

	public class TabWindowActivationParams : WindowActivationParams
	{
		public TabWindowActivationParams(Type tabPageControlType)
		{
this.TabPageControlType = tabPageControlType;
		}

		public Type TabPageControlType { get; private set; }
	}
}
