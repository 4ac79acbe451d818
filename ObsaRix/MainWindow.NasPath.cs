/*
 * Opens the website uploads folder in the system shell from the NAS menu and reports any failure
 * to the log and the user.
 */
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using ObsaRix.BLL;
using ObsaRix.Config;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        private async void MenuNasPath_Click(object sender, RoutedEventArgs e)
        {
            // 打开文件夹
            try
            {
                // UseShellExecute lets the shell open a folder path; without it, Process.Start
                // would try to run the path as an executable.
                Process.Start(new ProcessStartInfo()
                {
                    FileName = WebsiteUploadsPath,
                    UseShellExecute = true
                });
            }
            catch (Exception exp)
            {
                // The log gets the full exception text, while the dialog shows only the short
                // message.
                LogUtils.LogInfo($"打开NAS文件夹失败，原因：{exp.ToString()}", LogType.LogErr);
                MessageBox.Show($"打开文件夹时出错: {exp.Message}", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
