/*
 * Code-behind that only loads its XAML; its editing and keyboard behaviour comes from
 * ReviewParticipantBaseControl.
 */
using System.Windows;
using System.Windows.Controls;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using User = Devart.ReviewAssistant.Models.User;

namespace Devart.ReviewAssistant.View
{
    public partial class ReviewAssigneeControl : ReviewParticipantBaseControl
    {
        public ReviewAssigneeControl()
        {
            InitializeComponent();
        }
    }
}
