/*
 * A tree node that also holds a list of child nodes.
 */
using System.Collections.Generic;

namespace Devart.ReviewAssistant
{
	public interface ITreeFolder : ITreeNode
	{
		IList<ITreeNode> Children
		{
			get;
		}
	}
}
