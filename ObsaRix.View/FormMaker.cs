/*
 * Builds rounded, bordered input fields and flat buttons for WPF forms assembled in code, using
 * two hex colours passed to the constructor. Each input method lays out an 18-unit icon from the
 * application's Resource folder beside an editing control in a horizontal StackPanel. It wraps
 * them in a Border with 8-unit corners and returns the editing control through an out parameter so
 * the caller can read what is typed. Focus handlers on that control switch the border between the
 * basic and border colours. Buttons take their shape from StyleHelper.GetButtonTemplate and their
 * colours from the strings passed in.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ObsaRix.View
{
    public class FormMaker
    {
        /// <summary>
        /// Hex colour of the border while an input has keyboard focus; the constructor always
        /// replaces this default.
        /// </summary>
        string ColorBasic = "#00a0e9";
        /// <summary>
        /// Hex colour of the border while the input is not focused; the constructor also replaces
        /// this default.
        /// </summary>
        string ColorBorder = "#dfe1e6";
        /// <summary>
        /// Both strings must parse with ColorConverter, because each input method converts them on
        /// every call and an unparsable value throws there rather than here.
        /// </summary>
        public FormMaker(string mColorBasic, string mColorBorder)
        {
            ColorBasic = mColorBasic;
            ColorBorder = mColorBorder;
        }
        /// <summary>
        /// Margin sets the spacing: half of it sits before the icon and half before the text box.
        /// left and top become the outer Border's margin, and left is also subtracted from the text
        /// box width.
        /// </summary>
        public Border CreateIconInput(string icon, double Margin, int Radius, double left, double top, double w, double h, out TextBox mTextBox)
        {
            // Both brushes are created on every call and captured by the focus handlers below, so
            // each field keeps its own pair.
            SolidColorBrush blueBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ColorBasic));
            SolidColorBrush borderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ColorBorder));
            var panel = new StackPanel
            {
                Width = w,
                Height = h,
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
            };
            var gap = Margin / 2;
            var topMargin = 0.0;
            var iw = 18.0;
            var ih = iw;
            var icoLeft = new Image
            {
                Width = iw,
                Height = ih,
                Source = new BitmapImage(new Uri("pack://application:,,,/ObsaRix;component/Resource/" + icon)),
                Margin = new Thickness(gap, topMargin, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The text box gets what remains of w after the icon, the gap, left and a full Margin.
            // For example, w = 300, Margin = 20 and left = 10 give 300 - 18 - 10 - 10 - 20 = 242,
            // so the gaps, icon and box fill 280 of the panel's 300.
            iw = w - iw- Margin / 2- left- Margin;
            ih = h;
            // The text box has no border or padding of its own, so only the outer Border is
            // visible. The telephone-number input scope asks for a number-oriented on-screen
            // keyboard.
            mTextBox = new TextBox
            {
                Width = iw,
                Height = ih,
                FontSize = 14,
                Padding = new Thickness(0, 0, 0, 0),
                BorderThickness = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(gap, topMargin, 0, 0),
                InputScope = new InputScope()
                {
                    Names = { new InputScopeName(InputScopeNameValue.TelephoneNumber) }
                },
                VerticalContentAlignment = VerticalAlignment.Center,
                Focusable = true,
                IsHitTestVisible = true
            };
            panel.Children.Add(icoLeft);
            panel.Children.Add(mTextBox);
            // This Border is what the caller places; ClipToBounds keeps the panel's children
            // inside the Border's layout box.
            var BorderBox = new Border
            {
                CornerRadius = new CornerRadius(8),
                BorderBrush = borderBrush,
                BorderThickness = new Thickness(1),
                ClipToBounds = true,
                Child = panel,
                Margin = new Thickness(left, top, 0, 0)
            };
            // Focus swaps the border colour; the handlers capture BorderBox, so they can only be
            // attached after it is built.
            mTextBox.GotFocus += (s, e) => BorderBox.BorderBrush = blueBrush;
            mTextBox.LostFocus += (s, e) => BorderBox.BorderBrush = borderBrush;
            return BorderBox;
        }
        /// <summary>
        /// Uses the same layout as CreateIconInput, but the editing area is a Grid that stacks a
        /// placeholder TextBlock under a transparent PasswordBox, because PasswordBox has no
        /// placeholder of its own.
        /// </summary>
        public Border CreateIconPwdInput(string icon, string placeholder, double Margin, int Radius, double left, double top, double w, double h, out PasswordBox pwdBox)
        {
            SolidColorBrush blueBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ColorBasic));
            SolidColorBrush borderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ColorBorder));
            var panel = new StackPanel
            {
                Width = w,
                Height = h,
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
            };
            var gap = Margin / 2;
            var topMargin = 0.0;
            var iw = 18.0;
            var ih = iw;
            var icoLeft = new Image
            {
                Width = iw,
                Height = ih,
                Source = new BitmapImage(new Uri("pack://application:,,,/ObsaRix;component/Resource/" + icon)),
                Margin = new Thickness(gap, topMargin, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Uses the same width rule as the plain input; the Grid takes this width and the
            // PasswordBox stretches to fill it.
            iw = w - iw - Margin / 2 - left - Margin;
            ih = h;
            var cgrid = new Grid
            {
                Width = iw,
                Height = ih,
                Margin = new Thickness(gap, topMargin, 0, 0)
            };
            // It is added to the Grid before the PasswordBox, so it is drawn beneath it and shows
            // through the box's transparent background. Hit testing is off so it never takes
            // clicks.
            var placeholderText = new TextBlock
            {
                Text = placeholder,
                Foreground = Brushes.Gray,
                FontSize = 14,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                IsHitTestVisible = false
            };
            pwdBox = new PasswordBox
            {
                FontSize = 14,
                Padding = new Thickness(0, 0, 0, 0),
                BorderThickness = new Thickness(0, 0, 0, 0),
                Background = Brushes.Transparent,
                VerticalContentAlignment = VerticalAlignment.Center,
                PasswordChar = '●',
                InputScope = new InputScope()
                {
                    Names = { new InputScopeName(InputScopeNameValue.TelephoneNumber) }
                },
                Focusable = true,
                IsHitTestVisible = true
            };
            // Hides the placeholder once any character is entered and shows it again when the
            // password becomes empty.
            pwdBox.PasswordChanged += (s, e) =>
            {
                if (s is PasswordBox passwordBox)
                {
                    placeholderText.Visibility = string.IsNullOrEmpty(passwordBox.Password)
                        ? Visibility.Visible
                        : Visibility.Hidden;
                }
            };
            // Order matters here: the later child is drawn on top, so the PasswordBox covers the
            // hint and receives input.
            cgrid.Children.Add(placeholderText);
            cgrid.Children.Add(pwdBox);
            panel.Children.Add(icoLeft);
            panel.Children.Add(cgrid);
            var BorderBox = new Border
            {
                CornerRadius = new CornerRadius(8),
                BorderBrush = borderBrush,
                BorderThickness = new Thickness(1),
                ClipToBounds = true,
                Child = panel,
                Margin = new Thickness(left, top, 0, 0)
            };
            // Uses the same focus colour switch as the plain input, again attached after BorderBox
            // exists.
            pwdBox.GotFocus += (s, e) => BorderBox.BorderBrush = blueBrush;
            pwdBox.LostFocus += (s, e) => BorderBox.BorderBrush = borderBrush;
            return BorderBox;
        }
        /// <summary>
        /// Radius and borderColor go into the StyleHelper template with a 1-unit border and no
        /// inner padding. That template paints its Border with the button's Background, which is
        /// why the Background set below colours the whole shape.
        /// </summary>
        public Button CreateBtn(int FontSize, string Title, double left, double top, int Radius, double w, double h, string textColor, string bgColor, string borderColor)
        {
            var button = new Button
            {
                Width = w,
                Height = h,
                Content = Title,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(left, top, 0, 0),
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Template = StyleHelper.GetButtonTemplate(borderColor, Radius, 1, 0),
                FontSize = FontSize
            };
            // A null or empty bgColor gives a transparent button; otherwise the string must be one
            // BrushConverter accepts, such as a hex or named colour.
            if (!string.IsNullOrEmpty(bgColor))
            {
                button.Background = (Brush)new BrushConverter().ConvertFrom(bgColor);
            }
            else
            {
                button.Background = Brushes.Transparent;
            }
            // Text falls back to black when textColor is null or empty.
            if (!string.IsNullOrEmpty(textColor)) {
                button.Foreground = (Brush)new BrushConverter().ConvertFrom(textColor);
            } else {
                button.Foreground = Brushes.Black;
            }
            return button;
        }
    }
}
