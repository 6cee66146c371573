using System.Collections.Generic;
using System.Windows.Media;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// File node in the Folder/File UI tree.
    /// </summary>
    public sealed class FileTreeViewModel : TreeNodeViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileTreeViewModel" /> class.
        /// </summary>
        /// <param name="model">The business element.</param>
        /// <param name="parent">The parent.</param>
        public FileTreeViewModel(TreeFile model, FolderTreeViewModel parent)
            : base(model, parent)
        {
        }

        /// <summary>
        /// Gets an <see cref="ImageSource" /> for the item.
        /// </summary>
        public override ImageSource Image
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the Folder/File tree model instance of the type <see cref="TreeFile" />.
        /// </summary>
        public TreeFile Model
        {
            get
            {
                return (TreeFile)base.Model;
            }
        }

        /// <summary>
        /// Gets a list of the <see cref="TreeNodeViewModelBase" /> instances.
        /// </summary>
        public override IList<TreeNodeViewModelBase> Children
        {
            // Files are leaf node.
            get
            {
                return null;
            }
        }
    }
}
