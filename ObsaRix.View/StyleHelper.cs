/*
 * Builds a Button ControlTemplate in code: a rounded Border holding a centred ContentPresenter,
 * using the border colour, corner radius, border width and content padding passed in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ObsaRix.View
{
    public static class StyleHelper
    {
        public static ControlTemplate GetButtonTemplate(string BorderColor, int Radius, int BorderWidth, int Padding)
        {
            ControlTemplate template = new ControlTemplate(typeof(Button));
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(Radius));
            // A null or empty colour leaves BorderBrush unset, so the border draws nothing even
            // when BorderWidth is above zero.
            if (!string.IsNullOrEmpty(BorderColor)) {
                border.SetValue(Border.BorderBrushProperty, (Brush)new BrushConverter().ConvertFrom(BorderColor));
            }
            border.SetValue(Border.BorderThicknessProperty, new Thickness(BorderWidth));
            // The template binding makes the Border paint whatever Background the button is given,
            // so callers colour it through Button.Background.
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Button.BackgroundProperty));
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            content.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
            content.SetValue(ContentPresenter.MarginProperty, new Thickness(Padding));
            border.AppendChild(content);
            template.VisualTree = border;
            return template;
        }
    }
}
