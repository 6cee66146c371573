/*
 * Watches the title and description text boxes and tells the ReviewViewModel whether the user has
 * filled them in by hand. The view model's IsTextSetting flag separates typing from its own
 * writes. The title's popup text control is also made clickable through CustomExpander.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public partial class ReviewControl : EntityContentControl
    {
        public ReviewControl()
        {
            this.InitializeComponent();
            // Changes made while the view model is writing the text itself (IsTextSetting) are
            // ignored, so programmatic updates never count as manual ones.
            titleBox.TextBox.TextChanged += (o, e) =>
                                               {
                                                   var viewModel = DataContext as ReviewViewModel;
                                                   if ((viewModel != null)
                                                       && !viewModel.IsTextSetting)
                                                   {
                                                       // Clearing the box sets the flag back to false; any
                                                       // non-empty text sets it to true.
                                                       viewModel.IsReviewTitleSetManually = !string.IsNullOrEmpty(((TextBox) e.Source).Text);
                                                   }
                                               };
            descriptionBox.TextBox.TextChanged += (o, e) =>
                                                     {
                                                         var viewModel = DataContext as ReviewViewModel;
                                                         if ((viewModel != null)
                                                             && !viewModel.IsTextSetting)
                                                         {
                                                             // Same rule as the title: empty text gives false,
                                                             // any other text gives true.
                                                             viewModel.IsDescriptionSetManually = !string.IsNullOrEmpty(((TextBox) e.Source).Text);
                                                         }
                                                   };
            CustomExpander.SetIsClickable(titleBox.PopupTextControl, true);
        }
    }
}
