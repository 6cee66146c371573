/*
 * Code-behind that only loads its XAML; all editing and keyboard handling comes from
 * ReviewParticipantBaseControl.
 */
using System.Windows;
using System.Windows.Controls;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.View
{
    public partial class ReviewModeratorsControl : ReviewParticipantBaseControl
    {
        public ReviewModeratorsControl()
        {
            this.InitializeComponent();
        }
    }
}
