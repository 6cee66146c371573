/*
 * Shows one 16-pixel image button for a set of comments on an editor marker, with an icon chosen
 * from their statuses. The first click fills a popup with one MarkerUIItem per comment, and every
 * click toggles it. Hovering the button previews a sole comment through the marker's manager.
 * While the popup is open, automatic Storage updates are cancelled so the list is not refreshed
 * under the user. A storage update, whether starting or already running, disables the control. The
 * nested PopupPlacer puts the popup just below the button and fits its height to the monitor's
 * working area.
 */
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Store;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Threading;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Thickness = System.Windows.Thickness;

namespace Devart.ReviewAssistant.View
{
    public partial class MarkerUICompound : DisposableControl
    {
        private readonly CommentsMarker _marker;
        private readonly CommentViewModel[] _comments;
        private ImageButton _button;
        private PopupPlacer _placer;

        public MarkerUICompound(CommentsMarker marker, CommentViewModel[] comments)
        {
            _marker = marker;
            _comments = comments;
            InitializeComponent();
            this.Width = 230;
            _button = new ImageButton
            {
                Width = 16,
                Height = 16,
                Style = ResourceHelper.CommonStyles["MarkerImageButtonStyle"] as Style,
                Focusable = false
            };
            // A resource reference rather than a fixed value, so the icon follows changes to the
            // resource under the chosen key.
            _button.SetResourceReference(ImageButton.NormalImageProperty, GetImageKey());
            this.RootGrid.Children.Add(_button);
            _button.Click += (sender, e) =>
            {
                // Items are built on the first click only, because FillStackPanel returns early
                // once the panel has children.
                this.FillStackPanel();
                this.Popup.IsOpen = !this.Popup.IsOpen;
            };
            this.Popup.Opened += Popup_Opened;
            this.Popup.Closed += Popup_Closed;
            _placer = new PopupPlacer(this.Popup, this);
            _button.MouseEnter += (sender, e) =>
            {
                // Only a single-comment marker previews on hover. With several comments, previews
                // come from the individual items in the popup.
                if (_comments.Length == 1) _marker.GetManager().SetSelectedComment(_comments[0].Editable.Id, false);
            };
            _button.MouseLeave += (sender, e) => { _marker.GetManager().ClearSelectedComment(); };
            // If storage is already updating, the marker is disabled at once and no Updating
            // handler is registered.
            if (Storage.Instance.IsInUpdate)
            {
                this.IsEnabled = false;
                return;
            }

            Storage.Instance.Updating.AddHandler(this, Storage_Updating);
        }

        /// <summary>
        /// A comment counts as reviewed when its status is anything but Open; the defect count
        /// covers open comments that have a defect. For several comments: all reviewed gives the
        /// multi-fixed key, otherwise any open defect gives multi-defect, otherwise plain multi.
        /// For example, three comments with two reviewed and one open with a defect give
        /// multi-defect. One comment maps the same way to fixed or defect. An empty array, or a
        /// single open comment without a defect, falls back to the normal key.
        /// </summary>
        public string GetImageKey()
        {
            int reviewedCount = _comments.Count(x => x.StatusValue != CommentStatus.Open);
            int fixedCount = _comments.Count(x => x.HasDefect && x.StatusValue == CommentStatus.Open);
            if (_comments.Length > 1)
            {
                if (_comments.Length == reviewedCount)
                {
                    return Images.MarkerMultiFixedKey;
                }

                if (fixedCount >= 1)
                {
                    return Images.MarkerMultiDefectKey;
                }

                return Images.MarkerMultiKey;
            }

            if (_comments.Length == 1)
            {
                if (reviewedCount == 1)
                {
                    return Images.MarkerFixedKey;
                }

                if (fixedCount == 1)
                {
                    return Images.MarkerDefectKey;
                }
            }

            return Images.MarkerNormalKey;
        }

        private void Storage_Updating(object sender, EventArgs e)
        {
            // The handler removes itself on the first update, so the marker is disabled once and
            // stops listening afterwards.
            Storage.Instance.Updating.RemoveHandler(this, Storage_Updating);
            this.IsEnabled = false;
        }
        private void FillStackPanel()
        {
            // A null or empty comment array leaves the panel empty. The children check makes the
            // fill happen once per control.
            if (this.ItemsPanel.Children.Count != 0 || _comments == null || _comments.Length == 0) return;
            foreach (var t in _comments)
            {
                // Each item also closes the popup when its details button is clicked.
                MarkerUIItem ui = null;
                DataBindHelper.PerformWithInstantBinding(() =>
                {
                    ui = new MarkerUIItem(t, _marker);
                    ui.Width = 230;
                });
                // ReSharper disable once AccessToModifiedClosure
                ui.detailsButton.Click += (sender, e) => { this.Popup.IsOpen = false; };
                this.ItemsPanel.Children.Add(ui);
            }
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            // Subscribing here and unsubscribing in Popup_Closed pairs the handlers, so
            // auto-updates are blocked only while the popup is visible.
            Storage.Instance.AutoUpdating += Storage_AutoUpdating;
        }

        private void Storage_AutoUpdating(object sender, CancelEventArgs e)
        {
            // Setting Cancel stops the automatic storage refresh.
            e.Cancel = true;
        }

        private void Popup_Closed(object sender, EventArgs e)
        {
            Storage.Instance.AutoUpdating -= Storage_AutoUpdating;
        }

        /// <summary>
        /// Computes _popupRect in the target's coordinates and returns its location from the custom
        /// placement callback. The width stays 0 because only the location and height are used.
        /// </summary>
        private sealed class PopupPlacer
        {
            private readonly Popup _popup;
            private Rect _popupRect;

            public PopupPlacer(Popup popup, FrameworkElement placementTarget)
            {
                _popup = popup;
                _popup.Placement = PlacementMode.Custom;
                _popup.PlacementTarget = placementTarget;
                _popup.CustomPopupPlacementCallback = (popupSize, targetSize, offset) =>
                {
                    CustomPopupPlacement placement = new CustomPopupPlacement(_popupRect.Location, PopupPrimaryAxis.None);
                    return new CustomPopupPlacement[] { placement };
                };

                // Any relayout of the marker re-runs placement while the popup is open.
                placementTarget.LayoutUpdated += (sender, e) =>
                {
                    if (_popup.IsOpen) UpdatePopupLayoutAsync();
                };
            }

            public bool IsPopupOpen()
            {
                return _popup.IsOpen;
            }

            /// <summary>
            /// Opening goes through UpdatePopupLayoutAsync, which sets the height first and then
            /// IsOpen. Closing is direct.
            /// </summary>
            public void SetOpen(bool value)
            {
                if (_popup.IsOpen != value)
                {
                    if (value)
                    {
                        UpdatePopupLayoutAsync();
                    }
                    else
                    {
                        _popup.IsOpen = false;
                    }
                }
            }

            private Rect GetScreenRect(PresentationSource source, Point point)
            {
                if (source == null)
                    throw new ArgumentNullException("source");

                double dpiX, dpiY;
                // The diagonal of TransformToDevice holds the DPI scale, turning
                // device-independent units into the physical pixels Screen.FromPoint expects. At
                // 150% scale, (100, 200) becomes (150, 300).
                Matrix m = source.CompositionTarget.TransformToDevice;
                dpiX = m.M11;
                dpiY = m.M22;
                int pixelX = (int)Math.Round(point.X * dpiX);
                int pixelY = (int)Math.Round(point.Y * dpiY);
                System.Drawing.Rectangle r = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(pixelX, pixelY)).WorkingArea;
                return new Rect(r.X, r.Y, r.Width, r.Height);
            }

            private void UpdatePopupLayoutAsync()
            {
                PresentationSource source = PresentationSource.FromVisual(_popup);
                if (source == null)
                {
                    _popup.IsOpen = false;
                }
                else
                {
                    // The popup is anchored 16 units below the target's top-left corner, just
                    // under the 16-pixel button.
                    Point pt = _popup.PlacementTarget.PointToScreen(new Point(0, 16));
                    Rect monitorRect = GetScreenRect(source, pt);
                    double popupHeight = 0d;
                    if (_popup.Child is Border border)
                    {
                        popupHeight += border.BorderThickness.Top + border.BorderThickness.Bottom;
                        if (border.Child is StackPanel panel)
                        {
                            popupHeight += panel.ActualHeight;
                        }
                    }

                    // The height is the content plus the border, at least 50, clipped to the space
                    // below the anchor. If less than 50 remains, the height becomes 50 and top
                    // moves up so the popup ends at the monitor bottom. With the anchor 20 above
                    // the bottom, min(20, h) = 20 < 50, so height is 50 and top = bottom - 50.
                    popupHeight = Math.Max(50, popupHeight);
                    double top = pt.Y;
                    double height = Math.Min(monitorRect.Bottom - pt.Y, popupHeight);
                    if (height < 50)
                    {
                        height = 50;
                        top = monitorRect.Bottom - height;
                    }

                    Rect oldValue = _popupRect;
                    _popupRect = new Rect(_popup.PlacementTarget.PointFromScreen(new Point(pt.X, top)), new Size(0, height));

                    // On an open popup the height is set only when the rectangle changed. This
                    // keeps the LayoutUpdated handler from setting it again when nothing moved.
                    if (_popup.IsOpen)
                    {
                        if (oldValue != _popupRect)
                        {
                            _popup.Height = _popupRect.Height;
                        }
                    }
                    else
                    {
                        _popup.Height = _popupRect.Height;
                        _popup.IsOpen = true;
                        // After opening, layout runs once more at Loaded priority, when the
                        // StackPanel's ActualHeight reflects the added items.
                        ThreadHelper.JoinableTaskFactory.WithPriority(_popup.Dispatcher, DispatcherPriority.Loaded).RunAsync(UpdateHeightAfterLoaded);
                    }
                }

                // This runs even when the popup was just closed for lack of a presentation source.
                // The Popup's non-public UpdateWindowPos is invoked through reflection to
                // reposition it at once. If that method is absent, switching Placement away and
                // back makes WPF recompute the custom placement.
                MethodInfo methodInfo = _popup.GetType().GetMethod("UpdateWindowPos", BindingFlags.NonPublic | BindingFlags.Instance);
                if (methodInfo != null)
                {
                    methodInfo.Invoke(_popup, null);
                }
                else
                {
                    _popup.Placement = PlacementMode.Absolute;
                    _popup.Placement = PlacementMode.Custom;
                }
            }

            /// <summary>
            /// Returns to the main thread before recomputing, since the layout reads and writes WPF
            /// elements.
            /// </summary>
            private async System.Threading.Tasks.Task UpdateHeightAfterLoaded()
            {
                await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync();
                UpdatePopupLayoutAsync();
            }
        }
    }
}
