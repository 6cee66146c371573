/*
 * A named tree node with its parent folder and full path.
 */
namespace Devart.ReviewAssistant
{
	public interface ITreeNode
	{
		string Name
		{
			get;
		}

		ITreeFolder Parent
		{
			get;
		}

		string FullPath
		{
			get;
		}
	}
}
