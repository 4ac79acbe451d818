using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObsaRix.Utils;
using ObsaRix.View;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRixWebsite.View
{
    /// <summary>
    /// NAS全量入库：重新扫描 uploads，把数据库中没有的文件夹与文件补记入库
    /// </summary>
    public class UpdateFileInfoWindow : Window
    {
        private readonly string mUploadsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Website", "wwwroot", "uploads");
        private readonly FileBLL mFileBLL;
        private readonly SystemInfoBLL mSystemInfoBLL;
        private readonly TextBlock mStatusText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0) };
        private readonly Button mStartBtn;

        public UpdateFileInfoWindow()
        {
            var dataHelper = new DataHelper20251029(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Website", "ObsaRix.db"));
            mFileBLL = new FileBLL(dataHelper);
            mSystemInfoBLL = new SystemInfoBLL(dataHelper);

            Title = "NAS全量入库";
            Width = 420;
            Height = 260;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = Brushes.White;

            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = "扫描NAS文件夹（" + mUploadsPath + "），把尚未入库的文件夹和文件补记入库。", TextWrapping = TextWrapping.Wrap });
            var formMaker = new FormMaker(ColorManager.ColorBasic, ColorManager.ColorBorder);
            mStartBtn = formMaker.CreateBtn(12, "开始全量入库", 0, 15, 8, 120, 32, "#ffffff", ColorManager.ColorBasic, ColorManager.ColorBasic);
            mStartBtn.HorizontalAlignment = HorizontalAlignment.Left;
            mStartBtn.Click += StartBtn_Click;
            panel.Children.Add(mStartBtn);
            panel.Children.Add(mStatusText);
            Content = panel;
        }

        private async void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            mStartBtn.IsEnabled = false;
            try
            {
                Directory.CreateDirectory(mUploadsPath);
                int count = await Task.Run(() => mFileBLL.AddMissingFiles(mUploadsPath, "/", path => Dispatcher.Invoke(() => mStatusText.Text = "正在入库：" + path)));
                mSystemInfoBLL.SetWaitGetThumbnail(true);
                mStatusText.Text = "入库完成，新增 " + count + " 个文件";
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("NAS全量入库失败，原因：" + ex.ToString(), LogType.LogErr);
                mStatusText.Text = "入库失败：" + ex.Message;
            }
            mStartBtn.IsEnabled = true;
        }
    }
}
