/*
 * User control whose markup holds a single path text block; its code only builds that markup in
 * the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// Interaction logic for FilePathHintControl.xaml
    /// </summary>
    public partial class FilePathHintControl : UserControl
    {
        #region Constructor

        public FilePathHintControl()
            : base()
        {
            InitializeComponent();
        }
        #endregion Constructor
    }
}
