/*
 * Shows script status or error messages, one ScriptNotificationWindow at a time. Every public
 * method runs on the UI thread through the application Dispatcher and first closes the windows
 * still tracked in the shared list. Show and ShowError then open a new window that closes itself
 * after ten seconds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace ObsaRix.View
{
    public static class ScriptNotifier
    {
        /// <summary>
        /// Holds the windows currently open through this class. It is only read and changed inside
        /// Dispatcher.Invoke, so all access happens on the UI thread.
        /// </summary>
        private static List<ScriptNotificationWindow> _activeWindows = new List<ScriptNotificationWindow>();
        public static void Show(string message)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // ToList takes a copy so closing windows cannot disturb the loop; the list itself
                // is cleared afterwards.
                foreach (var win in _activeWindows.ToList())
                {
                    win.Close();
                }
                _activeWindows.Clear();
                ScriptNotificationWindow currentWin = new ScriptNotificationWindow();
                currentWin.TxtMessage.Text = message;
                currentWin.Show();
                _activeWindows.Add(currentWin);
                // Each window gets its own ten-second timer for that window alone. If a newer
                // message has already replaced it, the timer targets a window that is already
                // closed and Remove finds nothing to remove.
                Task.Delay(10000).ContinueWith(_ =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (currentWin != null)
                        {
                            currentWin.Close();
                            _activeWindows.Remove(currentWin);
                        }
                    });
                });
            });
        }
        public static void Close()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var win in _activeWindows.ToList())
                {
                    win.Close();
                }
                _activeWindows.Clear();
            });
        }
        public static void ShowError(string errorMessage)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (var win in _activeWindows.ToList())
                {
                    win.Close();
                }
                _activeWindows.Clear();
                ScriptNotificationWindow errorWin = new ScriptNotificationWindow();
                errorWin.TxtMessage.Text = errorMessage;
                // Follows the same flow as Show, with a red window background marking the message
                // as an error.
                errorWin.Background = Brushes.Red;
                errorWin.Show();
                _activeWindows.Add(errorWin);
                Task.Delay(10000).ContinueWith(_ =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (errorWin != null)
                        {
                            errorWin.Close();
                            _activeWindows.Remove(errorWin);
                        }
                    });
                });
            });
        }
    }
}
