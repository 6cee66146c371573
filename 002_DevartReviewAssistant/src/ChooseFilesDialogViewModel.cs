/*
 * Wraps a TreeFolder in a tree of folder view models for the file-choice dialog. The tree is
 * exposed as a single root, as a one-item list for binding, and as a flattened, sorted list of
 * every node.
 */
using System;
using System.Collections.Generic;

namespace Devart.ReviewAssistant
{
  public class ChooseFilesDialogViewModel : ViewModelBase
  {
    private FolderTreeViewModel rootFolder;

    public ChooseFilesDialogViewModel(TreeFolder rootFolder)
    {
      InitializeVM(rootFolder);
    }

    public FolderTreeViewModel RootFolder
    {
      get { return rootFolder; }
    }

    // The dialog's tree lists the root folder (ChooseFilesDialog.xaml binds Items).
    public IList<FolderTreeViewModel> Items
    {
      get { return new List<FolderTreeViewModel> { rootFolder }; }
    }

    /// <summary>
    /// Collects nodes depth-first with each folder ahead of its contents, then sorts them by the
    /// nodes' default ordering, so the result does not keep tree order.
    /// </summary>
    public IList<TreeNodeViewModelBase> AllFilesAndFolders
    {
      get {
        var result = new List<TreeNodeViewModelBase>();
        if (rootFolder != null) {
          FillNodesList(rootFolder, result);
        }
        result.Sort();
        return result;
      }
    }


    private void InitializeVM(TreeFolder tree)
    {
      // The root gets a null parent; Fill populates its children before the change notification
      // goes out.
      rootFolder = new FolderTreeViewModel(tree, null);
      rootFolder.Fill();
      OnPropertyChanged("RootFolder");
    }

    private void FillNodesList(FolderTreeViewModel folder, List<TreeNodeViewModelBase> result)
    {
      if (folder == null) return;
      result.Add(folder);

      // Children that are neither folder nor file view models are skipped.
      foreach (var childNode in folder.Children) {
        var childFolder = childNode as FolderTreeViewModel;
        if (childFolder != null) {
          FillNodesList(childFolder, result);
        }
        else {
          var childFile = childNode as FileTreeViewModel;
          if (childFile != null) {
            result.Add(childFile);
          }
        }
      }
    }
  }
}
