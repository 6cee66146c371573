/*
 * Loads its markup; all other behaviour comes from EntityContentControl.
 */
namespace Devart.ReviewAssistant.View
{
    public partial class ReviewToolBar : EntityContentControl
    {
        #region Constructors (1) 

        public ReviewToolBar()
        {
            InitializeComponent();
        }

        #endregion Constructors 
    }
}
