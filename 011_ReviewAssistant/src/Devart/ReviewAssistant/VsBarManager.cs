/*
 * Provides one lazily created IBarManager instance; UpdateView refreshes command UI through
 * VsDocumentUtils.
 */
namespace Devart.ReviewAssistant
{
    public class VsBarManager : IBarManager
    {
        private static VsBarManager instance;

        /// <summary>
        /// The private constructor leaves Instance as the only way to obtain the object.
        /// </summary>
        private VsBarManager()
        {
        }

        public static VsBarManager Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new VsBarManager();
                }

                return instance;
            }
        }

        public void UpdateView()
        {
            VsDocumentUtils.UpdateCommandsUI();
        }
    }
}
