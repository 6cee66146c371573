/*
 * Leaf node of a file tree that holds a file name and its parent folder, both fixed at
 * construction. FullPath combines the parent's FullPath with the name, so it needs a non-null
 * parent.
 */
using System.IO;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
	public class TreeFile : ModelBase, ITreeNode
	{
		private string name;

		private ITreeFolder parent;

		public TreeFile(string fileName, ITreeFolder parent)
		{
			this.SetParent(parent);
			this.Name = fileName;
		}

		public string Name
		{
			get
			{
				return this.name;
			}

			private set
			{
				this.name = value;
			}
		}

		public ITreeFolder Parent
		{
			get
			{
				return this.parent;
			}
		}

		private void SetParent(ITreeFolder value)
		{
			this.parent = value;
		}

		public string FullPath
		{
			get
			{
				return Path.Combine(this.Parent.FullPath, this.Name);
			}
		}
	}
}
