/*
 * Base view model for tree nodes that wraps an ITreeNode model. It exposes the model's name and
 * path, keeps the parent folder view model, and orders nodes for sorting.
 */
using System;
using System.Windows.Media;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
	public abstract class TreeNodeViewModelBase : ViewModel<ModelBase>, IComparable<TreeNodeViewModelBase>
	{
		private readonly FolderTreeViewModel parent;

		protected TreeNodeViewModelBase(ITreeNode model, FolderTreeViewModel parent)
			: base((ModelBase)model)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}

			this.parent = parent;
		}

		public string Name
		{
			get
			{
				return ((ITreeNode)this.Model).Name;
			}
		}

		public FolderTreeViewModel Parent
		{
			get
			{
				return this.parent;
			}
		}

		public abstract ImageSource Image
		{
			get;
		}

		public abstract System.Collections.Generic.IList<TreeNodeViewModelBase> Children
		{
			get;
		}

		public string FullPath
		{
			get
			{
				return (this.Model as ITreeNode).FullPath;
			}
		}

		public string ParentFolderFullName
		{
			get
			{
				var p = this.Parent;
				// Null for a node without a parent view model.
				if (p == null)
				{
					return null;
				}

				return p.FullPath;
			}
		}

		public int CompareTo(TreeNodeViewModelBase other)
		{
			if (other == null)
			{
				return 1;
			}

			// Sorts folders before files and then by name ignoring case, with null first. Example:
			// folder "b" precedes file "a", and folders "A" and "a" compare equal.
			if (this is FileTreeViewModel && other is FolderTreeViewModel)
			{
				return 1;
			}

			if (this is FolderTreeViewModel && other is FileTreeViewModel)
			{
				return -1;
			}

			return string.Compare(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
		}
	}
}
