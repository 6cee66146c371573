/*
 * Loads image files stored as resources in ReviewAssistant assemblies and hands them to the WPF UI
 * in two ways. Fixed icons are exposed as properties. Each property loads its file once and keeps
 * the resulting ImageSource in a cache. Background-dependent icons are read into raw pixel buffers
 * once. Those buffers are rebuilt through IResourceManager.CreateBitmap for the current background
 * colour and stored in the shared ResourceDictionary under the prefixed keys declared here. This
 * class fills those keys only in UpdateDynamicImages, and GetImage reads back whatever is stored
 * there.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

using Color = System.Windows.Media.Color;
using ResourceDictionary = System.Windows.ResourceDictionary;

namespace Devart.ReviewAssistant
{
	public static class Images
	{
		/// <summary>
		/// Every key below is this prefix plus a name, e.g. RAImage_CommentBug. UpdateDynamicImages
		/// writes the keys into the resource dictionary, and GetImage reads them back.
		/// </summary>
		public static readonly string ReviewAssistantPrefix = "RAImage_";

		public static readonly string ReviewWaintingKey = ReviewAssistantPrefix + "ReviewWainting";
		public static readonly string ReviewResponseRequiredKey = ReviewAssistantPrefix + "ReviewResponseRequired";
		public static readonly string ReviewCompletedKey = ReviewAssistantPrefix + "ReviewCompleted";
		public static readonly string ReviewReworkingKey = ReviewAssistantPrefix + "ReviewReworking";
		public static readonly string ReviewClosedKey = ReviewAssistantPrefix + "ReviewClosed";
		public static readonly string CommentNormalKey = ReviewAssistantPrefix + "CommentNormal";
		public static readonly string CommentNormalFixedKey = ReviewAssistantPrefix + "CommentNormalFixed";

		public static readonly string CommentNormalClosedKey = ReviewAssistantPrefix + "CommentNormalClosed";
		public static readonly string CommentBugKey = ReviewAssistantPrefix + "CommentBug";
		public static readonly string CommentBugFixedKey = ReviewAssistantPrefix + "CommentBugFixed";
		public static readonly string CommentBugClosedKey = ReviewAssistantPrefix + "CommentBugClosed";
		public static readonly string LayoutOneColumnKey = ReviewAssistantPrefix + "LayoutOneColumn";
		public static readonly string LayoutTwoColumnKey = ReviewAssistantPrefix + "LayoutTwoColumn";
		public static readonly string LayoutThreeColumnKey = ReviewAssistantPrefix + "LayoutThreeColumn";
		public static readonly string UserActiveKey = ReviewAssistantPrefix + "UserActive";
		public static readonly string UserInactiveKey = ReviewAssistantPrefix + "UserInactive";
		public static readonly string AddReviewKey = ReviewAssistantPrefix + "AddReview";
		public static readonly string CollapseAllKey = ReviewAssistantPrefix + "CollapseAll";
		public static readonly string DescriptionKey = ReviewAssistantPrefix + "Description";
		public static readonly string DeleteKey = ReviewAssistantPrefix + "Delete";
		public static readonly string EditKey = ReviewAssistantPrefix + "Edit";
		public static readonly string OptionsKey = ReviewAssistantPrefix + "Options";
		public static readonly string ProjectActiveKey = ReviewAssistantPrefix + "ProjectActive";
		public static readonly string ProjectInactiveKey = ReviewAssistantPrefix + "ProjectInactive";
		public static readonly string RefreshKey = ReviewAssistantPrefix + "Refresh";
		public static readonly string CollapseKey = ReviewAssistantPrefix + "Collapse";
		public static readonly string ExpandKey = ReviewAssistantPrefix + "Expand";
		public static readonly string CheckKey = ReviewAssistantPrefix + "Check";
		public static readonly string ReviewerAcceptKey = ReviewAssistantPrefix + "ReviewerAccept";
		public static readonly string ReviewerRejectKey = ReviewAssistantPrefix + "ReviewerReject";
		public static readonly string SearchBoxCrossKey = ReviewAssistantPrefix + "SearchBoxCross";
		public static readonly string MagnifierKey = ReviewAssistantPrefix + "Magnifier";
		public static readonly string MarkerNormalKey = ReviewAssistantPrefix + "MarkerNormal";
		public static readonly string MarkerFixedKey = ReviewAssistantPrefix + "MarkerFixed";
		public static readonly string MarkerDefectKey = ReviewAssistantPrefix + "MarkerDefect";
		public static readonly string MarkerMultiDefectKey = ReviewAssistantPrefix + "MarkerMultiDefect";
		public static readonly string MarkerMultiKey = ReviewAssistantPrefix + "MarkerMulti";
		public static readonly string ReviewFilterKey = ReviewAssistantPrefix + "ReviewFilter";
		public static readonly string ProjectFilterKey = ReviewAssistantPrefix + "ProjectFilter";
		public static readonly string RepositoryFolderSmallKey = ReviewAssistantPrefix + "RepositoryFolderSmall";
		public static readonly string RepositoryFileAddedKey = ReviewAssistantPrefix + "RepositoryFileAdded";
		public static readonly string RepositoryFileDeletedKey = ReviewAssistantPrefix + "RepositoryFileDeleted";
		public static readonly string MarkerMultiFixedKey = ReviewAssistantPrefix + "MarkerMultiFixedIcon";

		/// <summary>
		/// Holds static images by file name. A failed load is stored as null, so later requests for
		/// that name return null without loading again.
		/// </summary>
		static readonly Dictionary<string, ImageSource> _staticImagesCache = new Dictionary<string, ImageSource>();
		/// <summary>
		/// Holds raw pixel data by file name, independent of any background. A name whose load
		/// failed maps to null. Each background change rebuilds bitmaps from these buffers instead
		/// of reading the files again.
		/// </summary>
		static readonly Dictionary<string, ImageData> _dynamicImagesCache = new Dictionary<string, ImageData>();
		/// <summary>
		/// Read once when the class is initialised, so every read and write here goes to the
		/// dictionary that ResourceManager exposed at that moment.
		/// </summary>
		static ResourceDictionary _resourceDictionary = ResourceManager.ResourceDictionary;
		/// <summary>
		/// Holds the packed RGB of the background the dynamic images were last built for.
		/// Signatures range from 0 to 0xFFFFFF, so -1 never matches one and the first
		/// UpdateDynamicImages call always builds the images.
		/// </summary>
		static int _currentImageBackground = -1;
		/// <summary>
		/// Builds a pack URI into the Resources folder of a referenced ReviewAssistant assembly and
		/// loads it as a BitmapImage.
		/// </summary>
		static BitmapImage GetImageInternal(string imageName, bool isBase)
		{
			// Base images come from the assembly named plain ReviewAssistant. Otherwise the text
			// of the suffix from IResourceManager is appended to the assembly name.
			var suffix = isBase ? "" : GlobalServiceProvider.GetService<IResourceManager>().GetResourcesSuffix().ToString();
			try
			{
				return new BitmapImage(new Uri(string.Format("pack://application:,,,/ReviewAssistant{0};component/Resources/{1}", suffix, imageName), UriKind.Absolute));
			}
			catch
			{
				// Any exception, such as a missing file or assembly, becomes null, which the
				// callers and both caches treat as no image.
				return null;
			}
		}

		/// <summary>
		/// Static images default to the base assembly.
		/// </summary>
		static ImageSource GetStaticImage(string imageName)
		{
			return GetStaticImage(imageName, true);
		}

		/// <summary>
		/// The cache key is the file name alone, so the first isBase value used for a name decides
		/// which assembly that name is read from for the rest of the run.
		/// </summary>
		static ImageSource GetStaticImage(string imageName, bool isBase)
		{
			ImageSource imageSource;
			if (!_staticImagesCache.TryGetValue(imageName, out imageSource))
			{
				imageSource = GetImageInternal(imageName, isBase);
				_staticImagesCache.Add(imageName, imageSource);
			}
			return imageSource;
		}

		/// <summary>
		/// Dynamic images default to the suffixed assembly, the opposite of GetStaticImage's
		/// default.
		/// </summary>
		static ImageSource GetDynamicImage(string imageName)
		{
			return GetDynamicImage(imageName, false);
		}

		/// <summary>
		/// Returns a new bitmap on every call, built from the cached pixels and
		/// _currentImageBackground, so that field must be set first. UpdateDynamicImages sets it
		/// before calling here.
		/// </summary>
		static ImageSource GetDynamicImage(string imageName, bool isBase)
		{
			ImageData imageData;
			if (!_dynamicImagesCache.TryGetValue(imageName, out imageData))
			{
				var imageSource = GetImageInternal(imageName, isBase);
				if (imageSource != null)
				{
					var height = imageSource.PixelHeight;
					var width = imageSource.PixelWidth;
					// Stride is the byte length of one row at four bytes per pixel. For example, a
					// 16x16 image has stride 64 and a 1024-byte buffer.
					var stride = imageSource.PixelWidth * 4;
					var pixels = new byte[height * stride];
					imageSource.CopyPixels(pixels, stride, 0);
					imageData = new ImageData { DpiX = imageSource.DpiX, DpiY = imageSource.DpiY, Width = width, Height = height, Pixels = pixels };
				}
				// Added even when imageData is still null, so a file that failed to load is not
				// tried again.
				_dynamicImagesCache.Add(imageName, imageData);
			}
			if (imageData == null)
			{
				return null;
			}
			// Pixels and DPI go to the resource manager together with the current background
			// signature, which it uses to produce the bitmap.
			return GlobalServiceProvider.GetService<IResourceManager>().CreateBitmap(imageData, _currentImageBackground);
		}

		/// <summary>
		/// Each property below goes through the static cache. Repeated reads return the same
		/// ImageSource instance, or null if the file failed to load.
		/// </summary>
		public static ImageSource Warning
		{
			get { return GetStaticImage("warning_16x16.png"); }
		}

		public static ImageSource Error
		{
			get { return GetStaticImage("error_16x16.png"); }
		}

		public static ImageSource Info
		{
			get { return GetStaticImage("info_16x16.png"); }
		}

		public static ImageSource InfoSmall
		{
			get { return GetStaticImage("info_small_16x16.png"); }
		}

		public static ImageSource Question
		{
			get { return GetStaticImage("question_16x16.png"); }
		}

		public static ImageSource ConnectionError
		{
			get { return GetStaticImage("connection_error_16x16.png"); }
		}

		public static ImageSource ConnectionInformation
		{
			get { return GetStaticImage("connection_48x48.png"); }
		}

		public static ImageSource ConnectionRestricted
		{
			get { return GetStaticImage("connection_restricted_48x48.png"); }
		}

		public static ImageSource ConnectionCheck
		{
			get { return GetStaticImage("connection_48x48.png"); }
		}

		public static ImageSource ConnectionConfiguration
		{
			get { return GetStaticImage("connection_48x48.png"); }
		}

		public static ImageSource CloseIcon
		{
			get { return GetStaticImage("close_icon_11x11.png"); }
		}

		public static ImageSource Description
		{
			get { return GetStaticImage("description_16x16.png"); }
		}

		public static ImageSource FixedIcon
		{
			get { return GetStaticImage("fixed_gray_16x16.png"); }
		}

		public static ImageSource About
		{
			get { return GetStaticImage("about_256x256.png"); }
		}

		public static ImageSource Application
		{
			get { return GetStaticImage("application_256x256.png"); }
		}

		public static ImageSource ApplicationIcon
		{
			get { return GetStaticImage("application_32x32.png"); }
		}

		/// <summary>
		/// Unlike most static images, this one and Back are read from the suffixed assembly.
		/// </summary>
		public static ImageSource Project
		{
			get { return GetStaticImage("project_48x48.png", false); }
		}

		public static ImageSource Cancel
		{
			get { return GetStaticImage("close_16x16.png"); }
		}

		public static ImageSource Back
		{
			get { return GetStaticImage("back_32x32.png", false); }
		}

		public static ImageSource TreeFolder
		{
			get { return GetStaticImage("tree_folder_16x16.png"); }
		}

		/// <summary>
		/// Reads the resource dictionary directly, so for a dynamic key it returns the bitmap
		/// stored by the latest UpdateDynamicImages call.
		/// </summary>
		public static object GetImage(object key)
		{
			return _resourceDictionary[key];
		}

		/// <summary>
		/// Rebuilds every dynamic image and replaces its dictionary entry, but only when the
		/// background's RGB differs from the previous call. Repeated calls with the same colour
		/// cost only the comparison.
		/// </summary>
		public static void UpdateDynamicImages(Color background)
		{
			// Packs red into the low byte, green into the next byte and blue into the third. Alpha
			// is ignored, so colours that differ only in alpha count as the same. For example,
			// R=0x10, G=0x20 and B=0x30 give 0x302010.
			int backgroundSignature = background.R | background.G << 8 | background.B << 16;
			if (_currentImageBackground != backgroundSignature)
			{
				// Set before the images are built because GetDynamicImage passes this field to
				// CreateBitmap. Assigning it afterwards would build the new images for the
				// previous background.
				_currentImageBackground = backgroundSignature;
				// Each call yields a fresh bitmap, so every key receives a new object on each
				// background change. A file that failed to load stores null under its key.
				_resourceDictionary[ReviewWaintingKey] = GetDynamicImage("review_waiting_32x32.png");
				_resourceDictionary[ReviewResponseRequiredKey] = GetDynamicImage("review_response_required_32x32.png");
				_resourceDictionary[ReviewCompletedKey] = GetDynamicImage("review_completed_32x32.png");
				_resourceDictionary[ReviewReworkingKey] = GetDynamicImage("review_reworking_32x32.png");
				_resourceDictionary[ReviewClosedKey] = GetDynamicImage("review_closed_32x32.png");
				_resourceDictionary[CommentNormalKey] = GetDynamicImage("comment_normal_16x16.png");
				_resourceDictionary[CommentNormalFixedKey] = GetDynamicImage("comment_normal_fixed_16x16.png");
				_resourceDictionary[CommentNormalClosedKey] = GetDynamicImage("comment_normal_closed_16x16.png");
				_resourceDictionary[CommentBugKey] = GetDynamicImage("comment_bug_16x16.png");
				_resourceDictionary[CommentBugFixedKey] = GetDynamicImage("comment_bug_fixed_16x16.png");
				_resourceDictionary[CommentBugClosedKey] = GetDynamicImage("comment_bug_closed_16x16.png");
				_resourceDictionary[LayoutOneColumnKey] = GetDynamicImage("layout_one_column_32x32.png");
				_resourceDictionary[LayoutTwoColumnKey] = GetDynamicImage("layout_two_column_32x32.png");
				_resourceDictionary[LayoutThreeColumnKey] = GetDynamicImage("layout_three_column_32x32.png");
				_resourceDictionary[UserActiveKey] = GetDynamicImage("user_active_16x16.png");
				_resourceDictionary[UserInactiveKey] = GetDynamicImage("user_inactive_16x16.png");
				_resourceDictionary[AddReviewKey] = GetDynamicImage("add_review_16x16.png");
				_resourceDictionary[CollapseAllKey] = GetDynamicImage("collapse_all_16x16.png");
				// From here most images pass true and are read from the base assembly, while the
				// block above uses the suffixed one.
				_resourceDictionary[DescriptionKey] = GetDynamicImage("description_16x16.png", true);
				_resourceDictionary[DeleteKey] = GetDynamicImage("Delete_16x16.png", true);
				_resourceDictionary[EditKey] = GetDynamicImage("edit_16x16.png", true);
				_resourceDictionary[OptionsKey] = GetDynamicImage("options_16x16.png");
				_resourceDictionary[ProjectActiveKey] = GetDynamicImage("project_active_16x16.png");
				_resourceDictionary[ProjectInactiveKey] = GetDynamicImage("project_48x48.png");
				_resourceDictionary[RefreshKey] = GetDynamicImage("refresh_16x16.png");
				_resourceDictionary[CollapseKey] = GetDynamicImage("Collapse_16x16.png", true);
				_resourceDictionary[ExpandKey] = GetDynamicImage("Expand_16x16.png", true);
				_resourceDictionary[CheckKey] = GetDynamicImage("Check_16x16.png", true);
				_resourceDictionary[ReviewerAcceptKey] = GetDynamicImage("reviewer_accept_16x16.png", true);
				_resourceDictionary[ReviewerRejectKey] = GetDynamicImage("reviewer_reject_16x16.png", true);
				_resourceDictionary[SearchBoxCrossKey] = GetDynamicImage("close_16x16.png", true);
				_resourceDictionary[MagnifierKey] = GetDynamicImage("magnifier_16x16.png", true);
				_resourceDictionary[MarkerNormalKey] = GetDynamicImage("marker_normal_16x16.png", true);
				_resourceDictionary[MarkerFixedKey] = GetDynamicImage("marker_fixed_16x16.png", true);
				_resourceDictionary[MarkerDefectKey] = GetDynamicImage("marker_defect_16x16.png", true);
				_resourceDictionary[MarkerMultiKey] = GetDynamicImage("marker_multi_16x16.png", true);
				_resourceDictionary[MarkerMultiFixedKey] = GetDynamicImage("marker_fixed_multi_16x16.png", true);
				_resourceDictionary[MarkerMultiDefectKey] = GetDynamicImage("marker_defect_multi_16x16.png", true);
				_resourceDictionary[ReviewFilterKey] = GetDynamicImage("magnifier_16x16.png", true);
				_resourceDictionary[ProjectFilterKey] = GetDynamicImage("project_inactive_16x16.png", true);
				_resourceDictionary[RepositoryFolderSmallKey] = GetDynamicImage("repo_folder_16x16.png", true);
				_resourceDictionary[RepositoryFileAddedKey] = GetDynamicImage("repo_file_added_16x16.png", true);
				_resourceDictionary[RepositoryFileDeletedKey] = GetDynamicImage("repo_file_deleted_16x16.png", true);
			}
		}
	}
}
