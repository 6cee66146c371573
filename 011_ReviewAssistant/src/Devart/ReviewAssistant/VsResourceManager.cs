/*
 * Supplies Visual Studio version, edition and settings-key lookups through VsDocumentUtils and
 * VsUtils, and turns raw pixel data into themed WPF bitmaps. Each instance creates its own brush
 * storage, and a shared instance is created on first access.
 */
using Devart.ReviewAssistant.Common;
using System;
using System.IO;
using System.Security.Policy;
using System.Windows.Media.Imaging;


using Devart.ReviewAssistant.Contracts;
namespace Devart.ReviewAssistant
{
  public class VsResourceManager : IResourceManager
  {
    private static VsResourceManager _instance;

    private readonly IVsBrushesStorage _vsBrushesStorage;

    public static VsResourceManager Instance => _instance ?? (_instance = new VsResourceManager());

    public IVsBrushesStorage VsBrushesStorage => _vsBrushesStorage;

    public VsResourceManager()
    {
      _vsBrushesStorage = new VsBrushesStorage();
    }

    public int GetResourcesSuffix()
    {
      int num = VsDocumentUtils.GetVSVersion();
      // Caps the version at 11; for example, 15 returns 11 and 10 stays 10.
      if (num > 11)
      {
        num = 11;
      }
      return num;
    }

    public BitmapSource CreateBitmap(ImageData imageData, int currentImageBackground)
    {
      // The pixels are copied so that ThemeDIBits changes the copy rather than imageData. If
      // theming throws, the error is reported under caller "VsUtils", so it is shown once per
      // message and type, and the unthemed copy is still used.
      byte[] array = new byte[imageData.Pixels.Length];
      ((Array)imageData.Pixels).CopyTo((Array)array, 0);
      try
      {
        VsDocumentUtils.ThemeDIBits((uint)array.Length, array, (uint)imageData.Width, (uint)imageData.Height, fIsTopDownBitmap: true, (uint)currentImageBackground);
      }
      catch (Exception ex)
      {
        GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "VsUtils");
      }
      // The stride is the width times 4 bytes for Bgra32; for example, an image 16 pixels wide has
      // a stride of 64.
      return BitmapSource.Create(imageData.Width, imageData.Height, imageData.DpiX, imageData.DpiY, System.Windows.Media.PixelFormats.Bgra32, null, array, imageData.Width * 4);
    }

    public string GetEnvironmentEdition()
    {
      return VsDocumentUtils.GetVSEdition();
    }

    public int GetVsVersion()
    {
      return VsDocumentUtils.GetVSVersion();
    }

    public string GetVsSettingsRegistryKey()
    {
      return VsUtils.GetVsSettingsRegistryKey();
    }
  }
}
