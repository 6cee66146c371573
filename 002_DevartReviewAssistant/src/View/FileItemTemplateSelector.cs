/*
 * Picks a tree item template by the item's type alone. FileItemViewModel items get FileTemplate,
 * and everything else, including null, gets FolderTemplate; the container is ignored.
 */
namespace Devart.ReviewAssistant.View
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Choose from the following templates: folder or file
    /// </summary>
    public class FileItemTemplateSelector : DataTemplateSelector
    {
        #region Properties

        /// <summary>
        /// Both are set by whoever creates the selector; if one is left unset, SelectTemplate
        /// returns null for that kind of item.
        /// </summary>
        public DataTemplate FileTemplate{ get; set; }
        public DataTemplate FolderTemplate{ get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// This returns a DataTemplate. The user can customize for every element
        /// </summary>
        /// <param name="item">The item to choose a template for</param>
        /// <param name="container">Not used</param>
        /// <returns>Adecuate DataTemplate for TreeView.ItemTemplate</returns>
        public override DataTemplate SelectTemplate(object item,
        DependencyObject container)
        {
            // Choose the template from the type of the items.
            if (item is FileItemViewModel)
                return FileTemplate;
            else
                return FolderTemplate;
        }
        #endregion Methods
    }
}
