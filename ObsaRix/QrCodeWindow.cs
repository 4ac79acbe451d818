using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.QrCode;

namespace ObsaRix
{
    /// <summary>
    /// 显示网址的二维码（手机扫码访问）与网址文字
    /// </summary>
    public class QrCodeWindow : Window
    {
        public QrCodeWindow(string url)
        {
            Title = "扫码访问";
            Width = 320;
            Height = 380;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = Brushes.White;

            // 生成二维码像素（BGRA 32 位）
            var writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 240, Height = 240, Margin = 1, CharacterSet = "UTF-8" }
            };
            var pixelData = writer.Write(url);
            var qrImage = new Image
            {
                Width = 240,
                Height = 240,
                Margin = new Thickness(0, 20, 0, 10),
                Source = BitmapSource.Create(pixelData.Width, pixelData.Height, 96, 96, PixelFormats.Bgra32, null, pixelData.Pixels, pixelData.Width * 4)
            };

            // 网址文字（只读，可复制）
            var urlBox = new TextBox
            {
                Text = url,
                IsReadOnly = true,
                BorderThickness = new Thickness(0),
                TextWrapping = TextWrapping.Wrap,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0),
                FontSize = 13
            };

            var panel = new StackPanel();
            panel.Children.Add(qrImage);
            panel.Children.Add(urlBox);
            Content = panel;
        }
    }
}
