/*
 * Builds the view-model tree for a TreeFolder model. Children are filled recursively: folders get
 * FolderTreeViewModel nodes and all other children are cast to TreeFile and wrapped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Devart.ReviewAssistant
{
    public sealed class FolderTreeViewModel : TreeNodeViewModelBase
    {
        private IList<TreeNodeViewModelBase> children;
        public FolderTreeViewModel(TreeFolder model, FolderTreeViewModel parent)
            : base(model, parent)
        {
            this.children = new List<TreeNodeViewModelBase>();
        }

        public override ImageSource Image
        {
            get { return Images.TreeFolder; }
        }

        public override IList<TreeNodeViewModelBase> Children
        {
            get { return children; }
        }

        public void Fill()
        {
            foreach (var child in ((TreeFolder)Model).Children)
            {
                // Children are matched by Name, so a repeated Fill adds only names that are new. A
                // skipped folder keeps its existing node and is not refilled.
                if (!Children.Any(a => a.Name == child.Name))
                {
                    var childFolder = child as TreeFolder;
                    if (childFolder != null)
                    {
                        var subFolderVm = new FolderTreeViewModel(childFolder, this);
                        Children.Add(subFolderVm);
                        subFolderVm.Fill();
                    }
                    else
                    {
                        FileTreeViewModel fileVm = new FileTreeViewModel((TreeFile)child, this);
                        Children.Add(fileVm);
                    }
                }
            }
        }
    }
}
