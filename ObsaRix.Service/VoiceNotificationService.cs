/*
 * Plays reminders for due to-do items from the local ObsaRix.db and shows their title and content
 * in a bar at the bottom of the host window. GetVoiceSecretary walks the due list in order. For
 * each item it first stores the next reminder time worked out by GetNextNoticeDate, then shows the
 * bar and plays the item's voice file, or just waits five seconds when there is none. Finally it
 * hides the bar, all on the calling thread. The bar only appears once CreatePlayerUI has run;
 * until then ShowPlayer does nothing. The bar's stop button and the playback loop share mWaveOut.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NAudio.Wave;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix.Service
{
    /// <summary>
    /// 语音秘书：到期的待办（RequiredMatters）播放提醒语音并显示提醒内容
    /// </summary>
    public class VoiceNotificationService
    {
        private readonly RequiredMattersBLL mRequiredMattersBLL;
        private Border? mPlayerBar;
        private TextBlock? mPlayerText;
        private WaveOutEvent? mWaveOut;

        public VoiceNotificationService()
        {
            // The same database path is built by the other windows, so they all work on one file.
            string dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Website", "ObsaRix.db");
            mRequiredMattersBLL = new RequiredMattersBLL(new DataHelper20251029(dbPath));
        }

        /// <summary>
        /// 在主界面底部加一条播放栏（播放时才显示）
        /// </summary>
        public void CreatePlayerUI(Grid host)
        {
            mPlayerText = new TextBlock { Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(10, 0, 10, 0) };
            var stopButton = new Button { Content = "停止", Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 10, 0) };
            // Stopping changes PlaybackState, which ends the polling loop in GetVoiceSecretary so
            // it moves to the next item; between items mWaveOut is null and the click does
            // nothing.
            stopButton.Click += (s, e) => mWaveOut?.Stop();
            var panel = new DockPanel();
            DockPanel.SetDock(stopButton, Dock.Right);
            panel.Children.Add(stopButton);
            panel.Children.Add(mPlayerText);
            mPlayerBar = new Border
            {
                Height = 36,
                VerticalAlignment = VerticalAlignment.Bottom,
                Background = (Brush)new BrushConverter().ConvertFrom("#CC000000")!,
                Child = panel,
                Visibility = Visibility.Collapsed
            };
            // Spanning every row and column lets the bar overlay the bottom of the whole host
            // whatever its layout; Math.Max(1, …) covers a grid with no definitions, which still
            // has one implicit row and column.
            Grid.SetRowSpan(mPlayerBar, Math.Max(1, host.RowDefinitions.Count));
            Grid.SetColumnSpan(mPlayerBar, Math.Max(1, host.ColumnDefinitions.Count));
            // A high Z-index keeps the bar above the host's other children.
            Panel.SetZIndex(mPlayerBar, 100);
            host.Children.Add(mPlayerBar);
        }

        /// <summary>
        /// 播放到期的待办提醒，并把下次提醒时间按重复规则后移（在调用线程上依次播放）
        /// </summary>
        /// <param name="websiteUrl">网站地址（rm_voice 是网站内路径）</param>
        public void GetVoiceSecretary(string websiteUrl)
        {
            foreach (var matter in mRequiredMattersBLL.GetDueList(DateTime.Now))
            {
                // The schedule is moved forward before playback, so it advances even when playback
                // fails or the user presses stop.
                mRequiredMattersBLL.SetNextNoticeDate(Convert.ToInt32(matter.rm_id), GetNextNoticeDate(matter));
                ShowPlayer(matter.rm_tt + "：" + matter.rm_ct);
                try
                {
                    // An item without a voice file still shows its text for five seconds;
                    // `continue` still runs the finally block, which hides the bar.
                    if (string.IsNullOrWhiteSpace(matter.rm_voice))
                    {
                        Thread.Sleep(5000);
                        continue;
                    }
                    // The URL is a plain concatenation, so one of websiteUrl or rm_voice must
                    // supply the separating slash.
                    using var reader = new MediaFoundationReader(websiteUrl + matter.rm_voice);
                    using var waveOut = new WaveOutEvent();
                    // Kept in the field only so the stop button can reach the current player.
                    mWaveOut = waveOut;
                    waveOut.Init(reader);
                    waveOut.Play();
                    // Polls every 200 ms and blocks the caller until playback ends or is stopped;
                    // on the UI thread, the stop button could not be clicked meanwhile.
                    while (waveOut.PlaybackState == PlaybackState.Playing)
                    {
                        Thread.Sleep(200);
                    }
                }
                catch (Exception ex)
                {
                    // A failed item is only logged; the loop goes on with the next item.
                    LogUtils.LogInfo($"播放待办提醒 {matter.rm_tt} 失败：{ex.Message}", LogType.LogErr);
                }
                finally
                {
                    // By now the using declarations in the try block have disposed the player, so
                    // clearing the field keeps the stop button from reaching it.
                    mWaveOut = null;
                    ShowPlayer(null);
                }
            }
        }

        /// <summary>
        /// 显示（text 为 null 时隐藏）播放栏
        /// </summary>
        private void ShowPlayer(string? text)
        {
            // Dispatcher.Invoke runs the update on the bar's UI thread and waits for it; when
            // CreatePlayerUI was never called the bar is null and nothing happens.
            mPlayerBar?.Dispatcher.Invoke(() =>
            {
                // CreatePlayerUI sets mPlayerText together with mPlayerBar, so it is non-null
                // whenever this runs.
                mPlayerText!.Text = text ?? "";
                mPlayerBar.Visibility = text == null ? Visibility.Collapsed : Visibility.Visible;
            });
        }

        /// <summary>
        /// 下次提醒时间：有星期（1-7，0 或 7 为周日）按周、有日期号按月、只有提醒日期的只提醒一次（返回 null），其余每天
        /// </summary>
        private static DateTime? GetNextNoticeDate(RequiredMattersModel matter)
        {
            // The time is parsed with invariant culture, for example "08:30"; if it can't be
            // parsed, the current time of day is used.
            TimeSpan time = TimeSpan.TryParse(matter.rm_notice_time, CultureInfo.InvariantCulture, out var t) ? t : DateTime.Now.TimeOfDay;
            // Every repeating rule starts from tomorrow, so an item is never rescheduled for later
            // today.
            DateTime next = DateTime.Today.AddDays(1) + time;
            if (!string.IsNullOrWhiteSpace(matter.rm_notice_week))
            {
                // `% 7` maps 7 to 0, matching DayOfWeek.Sunday. Example: today is Friday and the
                // week list is "1,3". Saturday (6) and Sunday (0) are skipped, and the result is
                // Monday at the notice time. A non-numeric entry makes int.Parse throw.
                var days = matter.rm_notice_week.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(a => int.Parse(a) % 7).ToList();
                while (!days.Contains((int)next.DayOfWeek))
                {
                    next = next.AddDays(1);
                }
                return next;
            }
            if (int.TryParse(matter.rm_notice_day, out int day) && day > 0)
            {
                // Always the next month, never the rest of this one. The day is clamped to that
                // month's length, so day 31 with a 28-day February gives the 28th. From the 10th
                // of January, day 20 gives 20 February.
                DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
                return month.AddDays(Math.Min(day, DateTime.DaysInMonth(month.Year, month.Month)) - 1) + time;
            }
            if (!string.IsNullOrWhiteSpace(matter.rm_notice_date))
            {
                // Only a fixed date means a one-time reminder, so null is stored as the next date.
                return null;
            }
            // No week, day or date rule means daily: tomorrow at the notice time.
            return next;
        }
    }
}
