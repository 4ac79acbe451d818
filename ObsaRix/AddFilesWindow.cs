/*
 * Lets the user pick a folder and copies every file under it into uploads/<folder name>, keeping
 * the relative layout and skipping files that already exist there. It then has FileBLL register
 * the files under that path that are not yet in the database. Copying and registering run on a
 * worker task, and progress text is sent back through the Dispatcher. When it succeeds,
 * SystemInfoBLL is flagged so thumbnails are produced. Both buttons are disabled for the whole
 * run.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using ObsaRix.Utils;
using ObsaRix.View;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRixWebsite.View
{
    /// <summary>
    /// NAS增量入库：选择一个文件夹，连同其中的文件复制到 uploads 下并入库
    /// </summary>
    public class AddFilesWindow : Window
    {
        /// <summary>
        /// The NAS root; each imported folder lands directly under it.
        /// </summary>
        private readonly string mUploadsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Website", "wwwroot", "uploads");
        private readonly FileBLL mFileBLL;
        private readonly SystemInfoBLL mSystemInfoBLL;
        private readonly TextBlock mPathText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0) };
        private readonly TextBlock mStatusText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0) };
        private readonly Button mPickBtn;
        private readonly Button mStartBtn;
        /// <summary>
        /// 选择的文件夹
        /// </summary>
        private string mFolder = "";

        public AddFilesWindow()
        {
            // Both BLLs share one DataHelper on the same database file.
            var dataHelper = new DataHelper20251029(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Website", "ObsaRix.db"));
            mFileBLL = new FileBLL(dataHelper);
            mSystemInfoBLL = new SystemInfoBLL(dataHelper);

            Title = "NAS增量入库";
            Width = 420;
            Height = 300;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = Brushes.White;

            var panel = new StackPanel { Margin = new Thickness(20) };
            panel.Children.Add(new TextBlock { Text = "选择一个文件夹，它和其中的文件会复制到NAS并入库。", TextWrapping = TextWrapping.Wrap });
            var formMaker = new FormMaker(ColorManager.ColorBasic, ColorManager.ColorBorder);
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 15, 0, 0) };
            mPickBtn = formMaker.CreateBtn(12, "选择文件夹", 0, 0, 8, 110, 32, ColorManager.ColorBasic, "", ColorManager.ColorBasic);
            mPickBtn.Click += PickBtn_Click;
            mStartBtn = formMaker.CreateBtn(12, "开始入库", 10, 0, 8, 110, 32, "#ffffff", ColorManager.ColorBasic, ColorManager.ColorBasic);
            mStartBtn.Click += StartBtn_Click;
            buttons.Children.Add(mPickBtn);
            buttons.Children.Add(mStartBtn);
            panel.Children.Add(buttons);
            panel.Children.Add(mPathText);
            panel.Children.Add(mStatusText);
            Content = panel;
        }

        private void PickBtn_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFolderDialog { Title = "选择要入库的文件夹" };
            // ShowDialog returns bool?; only a confirmed choice replaces the selection, and a
            // cancel keeps the previous folder.
            if (dialog.ShowDialog(this) == true)
            {
                mFolder = dialog.FolderName;
                mPathText.Text = "文件夹：" + mFolder;
            }
        }

        private async void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            // Checked again here because the folder may have been removed after it was picked.
            if (mFolder == "" || !Directory.Exists(mFolder))
            {
                MessageBox.Show("请先选择文件夹", "提示");
                return;
            }
            string name = new DirectoryInfo(mFolder).Name;
            // Only the last path segment is used: D:\Photos\2024 goes to uploads\2024, so two
            // source folders with the same name end up in the same target.
            string target = Path.Combine(mUploadsPath, name);
            // Rejects a choice whose target would sit inside the chosen folder, such as uploads
            // itself or a folder that contains it. Otherwise the copy would write into the tree it
            // is enumerating. Full paths are compared without regard to case.
            if (Path.GetFullPath(target).StartsWith(Path.GetFullPath(mFolder), StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show("不能选择NAS所在的文件夹", "提示");
                return;
            }
            // Disabling both buttons prevents a second run from overlapping; they are re-enabled
            // after the try/catch whether the run succeeds or fails.
            mPickBtn.IsEnabled = false;
            mStartBtn.IsEnabled = false;
            try
            {
                // The work runs on the thread pool; await resumes on the UI thread, so the lines
                // after it can touch controls directly.
                int count = await Task.Run(() =>
                {
                    // 复制（已存在的同名文件保留），再把尚未入库的文件夹与文件记入数据库
                    foreach (string file in Directory.GetFiles(mFolder, "*", SearchOption.AllDirectories))
                    {
                        // The relative layout is kept: <folder>\a\b.jpg is copied to
                        // uploads\<name>\a\b.jpg.
                        string dest = Path.Combine(target, Path.GetRelativePath(mFolder, file));
                        // Existing files are neither compared nor overwritten, so running the same
                        // folder again copies only new files.
                        if (!File.Exists(dest))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
                            File.Copy(file, dest);
                            // Invoke waits until the UI thread has shown the status before the
                            // next file is handled.
                            Dispatcher.Invoke(() => mStatusText.Text = "正在复制：" + file);
                        }
                    }
                    // Makes sure the target folder exists even when the source has no files,
                    // before registration runs.
                    Directory.CreateDirectory(target);
                    // The prefix has the form "/<name>/", for example "/2024/"; the return value
                    // is reported as the number of new files.
                    return mFileBLL.AddMissingFiles(mUploadsPath, "/" + name + "/", path => Dispatcher.Invoke(() => mStatusText.Text = "正在入库：" + path));
                });
                // Reached only after copying and registering both succeeded.
                mSystemInfoBLL.SetWaitGetThumbnail(true);
                mStatusText.Text = "入库完成，新增 " + count + " 个文件";
            }
            catch (Exception ex)
            {
                // The log gets the full exception text, while the user sees only its message.
                LogUtils.LogInfo("NAS增量入库失败，原因：" + ex.ToString(), LogType.LogErr);
                mStatusText.Text = "入库失败：" + ex.Message;
            }
            mPickBtn.IsEnabled = true;
            mStartBtn.IsEnabled = true;
        }
    }
}
