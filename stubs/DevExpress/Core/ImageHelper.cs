// Stand-in for DevExpress (not served by NuGet), written from the project's callers
// (007 CustomTableView and PageDataViewer: ImageHelper.CreateImageFromCoreEmbeddedResource for dialog icons).
namespace DevExpress.Xpf.Core.Native
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>Images embedded in the core assembly.</summary>
    public static class ImageHelper
    {
        /// <summary>The image embedded under a name ending with <paramref name="resourceName"/>;
        /// null when this assembly embeds none by that name (the stand-in embeds no images).</summary>
        public static ImageSource CreateImageFromCoreEmbeddedResource(string resourceName)
        {
            var assembly = typeof(ImageHelper).Assembly;
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceName, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                return null;
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                frame.Freeze();
                return frame;
            }
        }
    }
}
