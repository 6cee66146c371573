/*
 * Lets the user tick files in a tree built from a file provider's list of paths.
 * LoadContentRecursively must run first. It builds TreeFolder and TreeFile nodes under a root
 * named after initialFolder and sets the view model. On load it expands the root, ticks and
 * reveals the previously selected files, and hooks up column sizing and the external scroll bar.
 * The file name column's minimum width is recomputed in the background after expand, collapse and
 * vertical scroll, using only the rows on screen, and GetCheckedFiles reads the ticked nodes back
 * as paths relative to the root folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Devart.ReviewAssistant.Common;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// Interaction logic for ChooseFilesDialog.xaml
    /// </summary>
    public partial class ChooseFilesDialog : Window
    {
        /// <summary>
        /// Set by LoadContentRecursively; GetCheckedFiles and CheckFilesIfNeeded read RootFolder
        /// from it, so they need that method to have run.
        /// </summary>
        ChooseFilesDialogViewModel viewModel;
        /// <summary>
        /// Found from the tree view's scroll content presenter on load; if the lookup fails it
        /// stays null and the external scroll bar is not bound.
        /// </summary>
        private ScrollViewer viewer;
        public ChooseFilesDialog()
        {
            InitializeComponent();

            // Dirty fix: treelist doesn't notice theme change
            ThemeManager.SetThemeName(treeListControl, "Office2013Light");
        }

        public List<string> GetCheckedFiles()
        {
            var files = new List<string>();
            // Only nodes whose content is a FileTreeViewModel and whose IsChecked is exactly true
            // are returned; an indeterminate (null) check state is skipped.
            var iterator = new TreeListNodeIterator(treeListView.Nodes);
            while (iterator.MoveNext())
            {
                var file = iterator.Current.Content as FileTreeViewModel;
                if (file != null)
                {
                    if (iterator.Current.IsChecked != null)
                    {
                        if ((bool) iterator.Current.IsChecked)
                        {
                            // Paths are made relative to the root's FullPath, which is the same
                            // form that CheckFilesIfNeeded compares selectedFiles against.
                            files.Add(Devart.Common.PathHelper.GetRelativePath(
                                viewModel.RootFolder.FullPath, file.FullPath));
                        }
                    }
                }
            }
            return files;
        }

        public bool LoadContentRecursively(IFileProvider fileProvider, string initialFolder, List<string> selectedFiles)
        {
            var files = fileProvider.GetAllFiles();
            // A null list makes the method return false without setting the data context or
            // hooking Loaded.
            if (files == null)
                return false;
            var rootFolder = new TreeFolder(initialFolder, null);

            foreach (var file in files)
            {
                // Each path is split on the platform separator and walked part by part:
                // src\View\A.cs finds or creates folder src under the root, then View under src,
                // and adds A.cs under View unless a child of that name exists, so a repeated path
                // adds one node.
                var path = file.Split(System.IO.Path.DirectorySeparatorChar);

                var curFolder = rootFolder;
                for (int i = 0; i < path.Length; i++)
                {
                    if (i == path.Length - 1)
                    {
                        //  Adding last element as file
                        var name = path[i];
                        var node = curFolder.Children.FirstOrDefault(a => a.Name == name);
                        if (node == null)
                        {
                            node = new TreeFile(name, curFolder);
                            curFolder.Children.Add(node);
                        }
                    }
                    else
                    {
                        //  Adding folder elements
                        var pathPart = path[i];
                        // If the matching child is a file rather than a folder, the cast gives
                        // null and a second node with the same name is added as a folder.
                        var folder = curFolder.Children.FirstOrDefault(a => a.Name == pathPart) as TreeFolder;
                        if (folder == null)
                        {
                            folder = new TreeFolder(pathPart, curFolder);
                            curFolder.Children.Add(folder);
                        }
                        curFolder = folder;
                    }
                }
            }

            viewModel = new ChooseFilesDialogViewModel(rootFolder);
            DataContext = viewModel;

            Loaded += (o, args) =>
            {
                SafeInvoker.Invoke(new Action(() =>
                {
                    if (treeListView.Nodes == null)
                        return;

                    // The recursive iterator finds the root folder's node wherever it sits and
                    // expands it.
                    var iterator = new TreeListNodeIterator(treeListView.Nodes, /*recursive=*/ true);
                    while (iterator.MoveNext())
                    {
                        if (iterator.Current != null && iterator.Current.Content == viewModel.RootFolder)
                            iterator.Current.IsExpanded = true;
                    }

                    // Ticking runs after the root is expanded; each ticked file also expands every
                    // ancestor so that it can be seen.
                    CheckFilesIfNeeded(selectedFiles);

                    // These handlers are attached after the initial expansion and ticking, so
                    // those expansions do not queue width updates through them.
                    treeListView.NodeExpanded += FilesTreeView_NodeExpandedCollapsed;
                    treeListView.NodeCollapsed += FilesTreeView_NodeExpandedCollapsed;

                    treeListColumn.BestFitArea = BestFitArea.Rows;
                    treeListColumn.BestFitMode = BestFitMode.Smart;
                    // Best fit considers only rows whose node has a visible index and whose row
                    // control exists and is visible, so the width fits what is on screen rather
                    // than every node.
                    treeListView.CustomBestFit += (sender, bestFitArgs) =>
                    {
                        IList<int> rowHandles = new List<int>();
                        var view = bestFitArgs.Column.View as TreeListView;

                        for (int rowNumber = 0; rowNumber < view.TotalNodesCount; rowNumber++)
                        {
                            var currentNode = view.GetNodeByRowHandle(rowNumber);
                            var displayed = view.GetRowElementByRowHandle(currentNode.RowHandle) as RowControl;
                            var isVisibleNode = view.GetNodeVisibleIndex(currentNode) != -1;
                            if (isVisibleNode && displayed != null && displayed.IsVisible)
                                rowHandles.Add(currentNode.RowHandle);
                        }
                        bestFitArgs.BestFitRows = rowHandles;
                    };

                    var content = treeListView.ScrollContentPresenter as ScrollContentPresenter;
                    if (content != null)
                        viewer = content.TemplatedParent as ScrollViewer;

                    if (viewer != null)
                    {
                        bindableScrollBar.BoundScrollViewer = viewer;
                        viewer.ScrollChanged += ScrollContentPresenter_ScrollChanged;
                    }
                    // An initial width pass that is allowed to shrink the column.
                    SetFileNameColumnMinWidth(false);
                }));
            };


            return true;
        }

        /// <summary>
        /// Static, so every dialog instance shares this lock around the width updates queued by
        /// SetFileNameColumnMinWidth.
        /// </summary>
        static object locker = new object();
        void ScrollContentPresenter_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scrolling that is only horizontal does not trigger a width update.
            if (e.VerticalChange != 0)
            {
                SetFileNameColumnMinWidth(true);
            }
        }

        private void FilesTreeView_NodeExpandedCollapsed(object sender, TreeListNodeEventArgs e)
        {
            SetFileNameColumnMinWidth(false);
        }

        private void SetFileNameColumnMinWidth(bool scrolling)
        {
            // Queued at Background priority, so the measurement runs after pending layout and
            // render work on the dispatcher.
            SafeInvoker.BeginInvoke(new Action(() =>
                {
                    lock (locker)
                    {
                        // Example: with MinWidth 200, a scroll pass that computes 150 returns and
                        // leaves 200, so the column only widens while scrolling, whereas an expand
                        // or collapse pass computing 150 lowers MinWidth to 150.
                        var width = treeListView.CalcColumnBestFitWidth(treeListColumn);
                        
                        // While scrolling, don't shrink the column below its current minimum width
                        if (scrolling && width < treeListColumn.MinWidth) return;
                        
                        if (width != treeListColumn.MinWidth)
                            treeListColumn.MinWidth = width;
                    }
                }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void CheckFilesIfNeeded(List<string> selectedFiles)
        {
            var iterator = new TreeListNodeIterator(treeListView.Nodes);
            while (iterator.MoveNext())
            {
                if (iterator.Current != null)
                {
                    var file = iterator.Current.Content as FileTreeViewModel;
                    if (file != null)
                    {
                        var relativePath = Devart.Common.PathHelper.GetRelativePath(viewModel.RootFolder.FullPath,
                                                                                    file.FullPath);
                        if (selectedFiles.Any(y => y.Equals(relativePath, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            var parentNode = iterator.Current.ParentNode;
                            while (parentNode != null)
                            {
                                parentNode.IsExpanded = true;

                                parentNode = parentNode.ParentNode;
                            }

                            iterator.Current.IsChecked = true;
                        }
                    }
                }
            }
        }


        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult true tells a ShowDialog caller that OK was pressed; any other way of
            // closing leaves it not true.
            DialogResult = true;
            Close();
        }
    }
}
