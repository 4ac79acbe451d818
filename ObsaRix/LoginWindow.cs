using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using ObsaRix.Utils;
using ObsaRix.View;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRix
{
    /// <summary>
    /// 登录窗口：手机号 + 短信验证码
    /// </summary>
    public class LoginWindow : Window
    {
        /// <summary>
        /// 电话输入框、发送验证码按钮所在行
        /// </summary>
        const int PhoneBoxY = 150;
        /// <summary>
        /// 验证码输入框
        /// </summary>
        const int VerifyBoxY = 220;
        /// <summary>
        /// 登录按钮
        /// </summary>
        const int LoginBtnY = 300;
        /// <summary>
        /// 输入框宽度
        /// </summary>
        const int InputWidth = 190;
        /// <summary>
        /// 按钮宽度
        /// </summary>
        const int BtnWidth = 120;
        /// <summary>
        /// 按钮高度
        /// </summary>
        const int ElementHeight = 40;
        /// <summary>
        /// 左边距
        /// </summary>
        const int LeftMargin = 20;

        private readonly Grid mGrid = new Grid();
        private readonly TextBox mPhoneBox;
        private readonly TextBox mCodeBox;
        private readonly Button mCodeBtn;
        private readonly Button mLoginBtn;
        private readonly DispatcherTimer mCountdownTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        private int mCountdown;
        private readonly ApiHelper mApiHelper = new ApiHelper();
        private readonly SystemInfoBLL mSystemInfoBLL;
        private readonly UserInfoBLL mUserInfoBLL;

        public LoginWindow()
        {
            var dataHelper = new DataHelper20251029(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Website", "ObsaRix.db"));
            mSystemInfoBLL = new SystemInfoBLL(dataHelper);
            mUserInfoBLL = new UserInfoBLL(dataHelper);

            Title = "ralmeno 登录";
            // Three margins plus the input and the button, plus 16. For example, 20 × 3 + 190 +
            // 120 + 16 = 386.
            Width = LeftMargin * 3 + InputWidth + BtnWidth + 16;
            Height = 420;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = Brushes.White;
            Content = mGrid;

            // logo 与标语
            mGrid.Children.Add(new Image
            {
                Width = 60,
                Height = 60,
                Margin = new Thickness(0, 30, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                Source = new BitmapImage(new Uri("pack://application:,,,/ObsaRix;component/Resource/icon_logo.png"))
            });
            mGrid.Children.Add(new Label
            {
                Content = "手机号登录",
                FontSize = 14,
                Margin = new Thickness(0, 95, 0, 0),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalContentAlignment = HorizontalAlignment.Center
            });

            FormMaker formMaker = new FormMaker(ColorManager.ColorBasic, ColorManager.ColorBorder);
            var phoneInput = formMaker.CreateIconInput("icon_phone.png", 20, 8, LeftMargin, PhoneBoxY, InputWidth, ElementHeight, out mPhoneBox);
            phoneInput.HorizontalAlignment = HorizontalAlignment.Left;
            phoneInput.VerticalAlignment = VerticalAlignment.Top;
            // The 11-character limit matches the ^1\d{10}$ check in CheckPhone.
            mPhoneBox.MaxLength = 11;
            mGrid.Children.Add(phoneInput);

            // The button starts after the input and one gap: 20 × 2 + 190 = 230.
            mCodeBtn = formMaker.CreateBtn(12, "发送验证码", LeftMargin * 2 + InputWidth, PhoneBoxY, 8, BtnWidth, ElementHeight, ColorManager.ColorBasic, "", ColorManager.ColorBasic);
            mCodeBtn.HorizontalAlignment = HorizontalAlignment.Left;
            mCodeBtn.VerticalAlignment = VerticalAlignment.Top;
            mCodeBtn.Click += CodeBtn_Click;
            mGrid.Children.Add(mCodeBtn);

            // This width spans the phone input, the gap and the button: 20 + 190 + 120 = 330. It
            // ends at 350, the same right edge as the button (230 + 120).
            var codeInput = formMaker.CreateIconInput("icon_code.png", 20, 8, LeftMargin, VerifyBoxY, LeftMargin + InputWidth + BtnWidth, ElementHeight, out mCodeBox);
            codeInput.HorizontalAlignment = HorizontalAlignment.Left;
            codeInput.VerticalAlignment = VerticalAlignment.Top;
            // The 6-character limit matches the ^\d{6}$ check in LoginBtn_Click.
            mCodeBox.MaxLength = 6;
            mGrid.Children.Add(codeInput);

            mLoginBtn = formMaker.CreateBtn(14, "登录", LeftMargin, LoginBtnY, 8, LeftMargin + InputWidth + BtnWidth, ElementHeight, "#ffffff", ColorManager.ColorBasic, ColorManager.ColorBasic);
            mLoginBtn.HorizontalAlignment = HorizontalAlignment.Left;
            mLoginBtn.VerticalAlignment = VerticalAlignment.Top;
            mLoginBtn.Click += LoginBtn_Click;
            mGrid.Children.Add(mLoginBtn);

            // Each tick counts down first, so starting from 60 the first tick shows 59. At 0 the
            // button is enabled again.
            mCountdownTimer.Tick += (s, e) =>
            {
                mCountdown--;
                if (mCountdown <= 0)
                {
                    mCountdownTimer.Stop();
                    mCodeBtn.Content = "发送验证码";
                    mCodeBtn.IsEnabled = true;
                }
                else
                {
                    mCodeBtn.Content = mCountdown + "秒后重发";
                }
            };
            // Stopping the timer on close keeps ticks from updating a button on a closed window.
            Closed += (s, e) => mCountdownTimer.Stop();
        }

        /// <summary>
        /// 发送验证码
        /// </summary>
        private async void CodeBtn_Click(object sender, RoutedEventArgs e)
        {
            string phone = mPhoneBox.Text.Trim();
            if (!CheckPhone(phone))
            {
                return;
            }
            // The button is disabled while the request is pending, so it can't be sent twice.
            mCodeBtn.IsEnabled = false;
            try
            {
                var result = await mApiHelper.PostAsync<JObject>("SendSmsCode", new { phone });
                if (result?.Status == ApiStatusCode.Status_Success)
                {
                    PopupHelper.ShowMessage(mGrid, "验证码已发送", "icon_success.png");
                    mCountdown = 60;
                    mCodeBtn.Content = mCountdown + "秒后重发";
                    mCountdownTimer.Start();
                    // Returning skips the re-enable at the end. During the countdown only the
                    // timer enables the button again.
                    return;
                }
                PopupHelper.ShowMessage(mGrid, string.IsNullOrEmpty(result?.Msg) ? "验证码发送失败" : result.Msg, "icon_warning.png");
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("发送验证码失败，原因：" + ex.ToString(), LogType.LoginErr);
                PopupHelper.ShowMessage(mGrid, "网络异常，请稍后再试", "icon_warning.png");
            }
            // This is reached after a failed response or an exception, so sending can be retried
            // at once.
            mCodeBtn.IsEnabled = true;
        }

        /// <summary>
        /// 手机号须为 1 开头的 11 位数字，否则提示并返回 false
        /// </summary>
        private bool CheckPhone(string phone)
        {
            // The pattern requires exactly 11 digits beginning with 1, with nothing before or
            // after.
            if (Regex.IsMatch(phone, @"^1\d{10}$"))
            {
                return true;
            }
            PopupHelper.ShowMessage(mGrid, "请输入正确的11位手机号", "icon_warning.png");
            return false;
        }

        /// <summary>
        /// 登录：保存凭据与管理员，显示主窗口并关闭本窗口
        /// </summary>
        private async void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            string phone = mPhoneBox.Text.Trim();
            string code = mCodeBox.Text.Trim();
            if (!CheckPhone(phone))
            {
                return;
            }
            if (!Regex.IsMatch(code, @"^\d{6}$"))
            {
                PopupHelper.ShowMessage(mGrid, "请输入6位数字验证码", "icon_warning.png");
                return;
            }
            mLoginBtn.IsEnabled = false;
            try
            {
                var result = await mApiHelper.PostAsync<JObject>("Login", new { phone, code });
                // A missing token becomes "", and the check below treats that as a failed login.
                string token = result?.obj?["token"]?.ToString() ?? "";
                if (result?.Status != ApiStatusCode.Status_Success || token == "")
                {
                    PopupHelper.ShowMessage(mGrid, string.IsNullOrEmpty(result?.Msg) ? "登录失败" : result.Msg, "icon_warning.png");
                    mLoginBtn.IsEnabled = true;
                    return;
                }
                string serverTime = "";
                // If SysDate is missing or not in this exact format, serverTime stays "".
                if (DateTime.TryParseExact(result.SysDate, "yyyyMMddHHmmssfff", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedServerTime))
                {
                    serverTime = parsedServerTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                // obj can't be null here, because a non-empty token was read from it above.
                mSystemInfoBLL.UpdateTokenAndVipInfo(phone, token, result.obj!["stime"]?.ToString() ?? "", result.obj["etime"]?.ToString() ?? "", serverTime);
                mUserInfoBLL.SaveAdminToken(phone, token);

                // 主窗口的 Activated 会执行 RunProgram
                var mainWindow = Application.Current.MainWindow;
                mainWindow.Show();
                // The state is reset in case the main window was minimized before it is activated.
                mainWindow.WindowState = WindowState.Normal;
                mainWindow.Activate();
                Close();
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("登录失败，原因：" + ex.ToString(), LogType.LoginErr);
                PopupHelper.ShowMessage(mGrid, "网络异常，请稍后再试", "icon_warning.png");
                // Only failure paths enable the button again. On success this window closes.
                mLoginBtn.IsEnabled = true;
            }
        }
    }
}
