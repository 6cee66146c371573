/*
 * Loads its markup and takes all other behaviour from the DisposableControl base class.
 */
namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// Interaction logic for ReviewWatchersControl.xaml
    /// </summary>
    public partial class ReviewWatchersControl : DisposableControl
    {
        #region Constructors (1) 

        public ReviewWatchersControl()
        {
            InitializeComponent();
        }

        #endregion Constructors 
    }
}
