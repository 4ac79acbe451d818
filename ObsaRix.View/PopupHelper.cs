/*
 * Shows a short-lived toast message, an icon plus text, over a page's Grid. ShowMessage places a
 * tagged Border on a shared overlay Canvas found or created by GetOrCreateOverlayCanvas, removing
 * any earlier toast so at most one is on the Canvas. When the toast loads it fades and slides in,
 * and three seconds after the call it fades out and is removed from the Canvas. The delayed
 * fade-out runs in a thread-pool continuation and so returns to the UI thread through the
 * application Dispatcher.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ObsaRix.View
{
    public static class PopupHelper
    {
        /// <summary>
        /// pic is a file name under the application's Resource folder, and msg is shown as given
        /// beside the icon.
        /// </summary>
        public static void ShowMessage(Grid g, string msg, string pic)
        {
            var overlayCanvas = GetOrCreateOverlayCanvas(g);
            // 如果已经存在弹窗, 则移除
            var existingPopup = overlayCanvas.Children.OfType<Border>()
                .FirstOrDefault(b => (b.Tag as string) == "messagePopup");
            // The tag is how an earlier toast is found; it is removed at once, without its
            // fade-out.
            if (existingPopup != null)
            {
                overlayCanvas.Children.Remove(existingPopup);
            }
            // 创建弹窗
            var popupBorder = new Border
            {
                Tag = "messagePopup",
                Background = Brushes.White,
                Padding = new Thickness(20, 10, 20, 10),
                CornerRadius = new CornerRadius(8),
                Opacity = 0, // 初始不可见
                BorderBrush =(Brush)new BrushConverter().ConvertFrom("#dfe1e6"),
                BorderThickness = new Thickness(1),
                Effect = new DropShadowEffect
                {
                    Color = Colors.Black,
                    Opacity = 0.1,
                    BlurRadius = 25,
                    ShadowDepth = 10,
                    Direction = 270
                }
            };
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 0)
            };
            var icoLeft = new Image
            {
                Width = 22,
                Height = 22,
                Source = new BitmapImage(new Uri("pack://application:,,,/ObsaRix;component/Resource/" + pic)),
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            panel.Children.Add(icoLeft);
            var messageText = new TextBlock
            {
                Text = msg,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 14
            };
            panel.Children.Add(messageText);
            popupBorder.Child = panel;
            Panel.SetZIndex(popupBorder, 1000); // 顶层
            overlayCanvas.Children.Add(popupBorder);

            // 添加 Loaded 事件处理
            popupBorder.Loaded += (s, e) =>
            {
                // Actual widths are only known after layout, so centring waits for Loaded. For
                // example, a canvas 800 wide and a toast 200 wide give x = 300.
                var x = (overlayCanvas.ActualWidth - popupBorder.ActualWidth) / 2;
                Canvas.SetLeft(popupBorder, x);
                // This top of 100 is overridden at once by the slide animation below, which moves
                // Canvas.Top from 20 to 50 and holds 50 after it ends.
                Canvas.SetTop(popupBorder, 100);

                var storyboard = new Storyboard();

                var fadeInAnimation = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = TimeSpan.FromSeconds(0.5)
                };
                Storyboard.SetTarget(fadeInAnimation, popupBorder);
                Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath(UIElement.OpacityProperty));

                // Slides the toast down 30 units over the same half second as the fade.
                var slideInAnimation = new DoubleAnimation
                {
                    From = 20,
                    To = 50,
                    Duration = TimeSpan.FromSeconds(0.5)
                };
                Storyboard.SetTarget(slideInAnimation, popupBorder);
                Storyboard.SetTargetProperty(slideInAnimation, new PropertyPath("(Canvas.Top)"));

                storyboard.Children.Add(fadeInAnimation);
                storyboard.Children.Add(slideInAnimation);

                storyboard.Begin();
            };
            // Measuring with unlimited space and arranging at the desired size gives the toast a
            // size before the Canvas lays it out. It is positioned here only if it is already
            // loaded; otherwise the Loaded handler does it.
            popupBorder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            popupBorder.Arrange(
                new Rect(0, 0, popupBorder.DesiredSize.Width, popupBorder.DesiredSize.Height));
            if (popupBorder.IsLoaded)
            {
                var x = (overlayCanvas.ActualWidth - popupBorder.ActualWidth) / 2;
                Canvas.SetLeft(popupBorder, x);
                Canvas.SetTop(popupBorder, 100);
            }
            // The three seconds count from this call, not from the end of the fade-in.
            Task.Delay(3000).ContinueWith(_ =>
            {
                // The continuation runs off the UI thread, and storyboards and Canvas children may
                // only be touched on the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var storyboard = new Storyboard();
                    var fadeOutAnimation = new DoubleAnimation
                    {
                        From = 1,
                        To = 0,
                        Duration = TimeSpan.FromSeconds(0.5)
                    };
                    Storyboard.SetTarget(fadeOutAnimation, popupBorder);
                    Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(UIElement.OpacityProperty));
                    var slideOutAnimation = new DoubleAnimation
                    {
                        From = Canvas.GetTop(popupBorder),
                        To = 50,
                        Duration = TimeSpan.FromSeconds(0.5)
                    };
                    Storyboard.SetTarget(slideOutAnimation, popupBorder);
                    Storyboard.SetTargetProperty(slideOutAnimation, new PropertyPath("(Canvas.Top)"));
                    // Removal waits for Completed so the fade-out is seen. Removing by reference
                    // leaves any newer toast in place.
                    storyboard.Completed += (s, e) => { overlayCanvas.Children.Remove(popupBorder); };
                    storyboard.Children.Add(fadeOutAnimation);
                    storyboard.Children.Add(slideOutAnimation);
                    storyboard.Begin();
                });
            });
        }
        /// <summary>
        /// 获取(或创建)一个专门承载“弹窗”的Canvas，覆盖Grid的整个区域，并设置Z-Index高于页面内容
        /// </summary>
        private static Canvas GetOrCreateOverlayCanvas(Grid parentGrid)
        {
            // Looks for the overlay by tag among the Grid's direct children, so repeated calls
            // reuse the one created on first use.
            var canvas = parentGrid.Children
                                   .OfType<Canvas>()
                                   .FirstOrDefault(c => (c.Tag as string) == "overlayCanvas");
            if (canvas == null)
            {
                // With IsHitTestVisible false, mouse input passes through the transparent overlay
                // to the page beneath.
                canvas = new Canvas
                {
                    Tag = "overlayCanvas",
                    Background = Brushes.Transparent,
                    IsHitTestVisible = false
                };
                // 让Canvas的行列跨度和Grid的定义一致,以免跨行/列时看不全
                Grid.SetRowSpan(canvas, Math.Max(1, parentGrid.RowDefinitions.Count));
                // Math.Max(1, ...) covers a Grid with no row or column definitions, which still
                // has one implicit row and column.
                Grid.SetColumnSpan(canvas, Math.Max(1, parentGrid.ColumnDefinitions.Count));

                // 设置Z-Index确保弹窗最高
                Panel.SetZIndex(canvas, 999); 

                // With Z-index 999 the overlay draws above the Grid's other children unless one
                // has a higher Z-index. The toast's own 1000 only orders it within the Canvas.
                parentGrid.Children.Add(canvas);
            }
            return canvas;
        }

    }
}
