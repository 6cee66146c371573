/*
 * One drop-down entry: texts, enabled and visible state, change event, and action.
 */
using System;

namespace Devart.ReviewAssistant.View
{
	public interface IDropDownItem
	{
		event EventHandler Changed;
		
		string Text
		{
			get;
		}

		string AlternativeText
		{
			get;
		}

		bool IsEnabled
		{
			get;
		}

		bool IsVisible
		{
			get;
		}

		void Execute();
	}
}
