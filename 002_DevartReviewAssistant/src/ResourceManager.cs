using System.Security.Permissions;
using System.Windows;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// Resource dictionary holder merged into the application resources.
    /// </summary>
    public static class ResourceManager
    {
        #region Fields

        private static ResourceDictionary _resourceDictionary;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the resource dictionary.
        /// </summary>
        /// <value>
        /// The resource dictionary merged into the application resources.
        /// </value>
        public static ResourceDictionary ResourceDictionary
        {
            get
            {
                if (_resourceDictionary == null)
                {
                    _resourceDictionary = new  ResourceDictionary();
                    Application.Current.Resources.MergedDictionaries.Add(_resourceDictionary);
                }
                return _resourceDictionary;
            }
        }

        #endregion
    }
}
