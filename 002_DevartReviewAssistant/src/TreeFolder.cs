/*
 * Folder node of an in-memory file tree that owns a mutable child list. It builds its full path by
 * walking parent links to the root and resolves relative paths one segment per level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
	public class TreeFolder : ModelBase, ITreeFolder
	{
		private readonly IList<ITreeNode> children;

		private string name;

		private ITreeFolder parent;

		public TreeFolder(string name, ITreeFolder parent)
		{
			this.Name = name;
			this.SetParent(parent);
			this.children = new List<ITreeNode>();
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

		public string FullPath
		{
			get
			{
				// Prepends each folder name up to the root, adding a separator after names not
				// already ending in one, so the result always ends with a separator. Example on
				// Windows: root "C:\" with child "src" gives "C:\src\".
				StringBuilder result = new StringBuilder();
				ITreeFolder currentFolder = this;
				do
				{
					if (string.IsNullOrEmpty(currentFolder.Name) || currentFolder.Name[currentFolder.Name.Length - 1] != Path.DirectorySeparatorChar)
					{
						result.Insert(0, Path.DirectorySeparatorChar);
					}

					result.Insert(0, currentFolder.Name);
					currentFolder = currentFolder.Parent;
				}
				while (currentFolder != null);

				return result.ToString();
			}
		}

		public IList<ITreeNode> Children
		{
			get
			{
				return this.children;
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

		public ITreeNode FindByRelativePath(string relativePath)
		{
			if (relativePath == null)
			{
				throw new ArgumentNullException("relativePath");
			}

			// Trimming outer separators lets "\a\b\" resolve like "a\b", and an empty path returns
			// this folder. Segments match case-insensitively at the first equal name; a file
			// before the last segment, or no match, yields null.
			relativePath = relativePath.Trim(Path.DirectorySeparatorChar);

			if (string.IsNullOrEmpty(relativePath))
			{
				return this;
			}
			else
			{
				int firstSeparator = relativePath.IndexOf(Path.DirectorySeparatorChar);
				string current;
				if (firstSeparator < 0)
				{
					current = relativePath;
					relativePath = string.Empty;
				}
				else
				{
					current = relativePath.Substring(0, firstSeparator);
					relativePath = relativePath.Substring(firstSeparator + 1);
				}

				foreach (ITreeNode child in this.Children)
				{
					if (string.Equals(child.Name, current, StringComparison.OrdinalIgnoreCase))
					{
						if (string.IsNullOrEmpty(relativePath))
						{
							return child;
						}
						else if (child is TreeFolder)
						{
							return ((TreeFolder)child).FindByRelativePath(relativePath);
						}
						else
						{
							return null;
						}
					}
				}

				return null;
			}
		}
	}
}
