using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using ObsaRix.Config;
using ObsaRix.Utils;
using ObsaRix.View;
using ObsaRixWebsite.BLL;
using ObsaRixWebsite.DAL;
using ObsaRixWebsite.Model;
using ObsaRixWebsite.Utils;

namespace ObsaRixWebsite.View
{
    /// <summary>
    /// 会员中心：会员期限、购买会员（创建订单、查询支付结果）、客服联系方式
    /// </summary>
    public class MembershipRenewalWindow : Window
    {
        private readonly ApiHelper mApiHelper = new ApiHelper();
        private readonly Grid mGrid = new Grid();
        private readonly string mToken;
        private readonly ComboBox mMonthsBox = new ComboBox { Width = 100, Margin = new Thickness(0, 0, 10, 0) };
        private readonly TextBlock mOrderText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0) };
        private readonly TextBlock mContactText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 20, 0, 0) };
        private readonly Button mPayStatusBtn;
        /// <summary>
        /// 当前订单号
        /// </summary>
        private string mOrderNo = "";

        public MembershipRenewalWindow()
        {
            // If the local database has no row, the token stays empty and the term labels show
            // nothing after the colon.
            var systemInfo = new SystemInfoBLL(new DataHelper20251029(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Website", "ObsaRix.db"))).GetTop1Model();
            mToken = systemInfo?.si_ui_token ?? "";

            Title = "会员中心";
            Width = 420;
            Height = 360;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = Brushes.White;
            Content = mGrid;

            var panel = new StackPanel { Margin = new Thickness(20) };
            mGrid.Children.Add(panel);
            panel.Children.Add(new TextBlock { Text = "会员开始时间：" + systemInfo?.si_stime, FontSize = 13 });
            panel.Children.Add(new TextBlock { Text = "会员到期时间：" + systemInfo?.si_etime, FontSize = 13, Margin = new Thickness(0, 5, 0, 15) });

            var formMaker = new FormMaker(ColorManager.ColorBasic, ColorManager.ColorBorder);
            var buyRow = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (int months in new[] { 1, 3, 12 })
            {
                mMonthsBox.Items.Add(new ComboBoxItem { Content = months + "个月", Tag = months });
            }
            mMonthsBox.SelectedIndex = 0;
            buyRow.Children.Add(mMonthsBox);
            var buyBtn = formMaker.CreateBtn(12, "购买会员", 0, 0, 8, 100, 32, "#ffffff", ColorManager.ColorBasic, ColorManager.ColorBasic);
            buyBtn.Click += BuyBtn_Click;
            buyRow.Children.Add(buyBtn);
            panel.Children.Add(buyRow);

            panel.Children.Add(mOrderText);
            mPayStatusBtn = formMaker.CreateBtn(12, "查询支付结果", 0, 10, 8, 120, 32, ColorManager.ColorBasic, "", ColorManager.ColorBasic);
            mPayStatusBtn.HorizontalAlignment = HorizontalAlignment.Left;
            mPayStatusBtn.Visibility = Visibility.Collapsed;
            mPayStatusBtn.Click += PayStatusBtn_Click;
            panel.Children.Add(mPayStatusBtn);
            panel.Children.Add(mContactText);

            // The contact is fetched after the window shows. On failure the text stays empty and
            // the error is only logged.
            Loaded += async (s, e) =>
            {
                try
                {
                    var result = await mApiHelper.PostUrlAsync<JObject>(ApiConfig.Api_SupportContact(), new { Token = mToken });
                    mContactText.Text = "客服联系方式：" + result?.obj?["contact"];
                }
                catch (Exception ex)
                {
                    LogUtils.LogInfo("获取客服联系方式失败，原因：" + ex.Message, LogType.LogErr);
                }
            };
        }

        /// <summary>
        /// 创建订单并打开支付页面
        /// </summary>
        private async void BuyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Without a token, ask the user to log in instead of calling the server.
            if (mToken == "")
            {
                PopupHelper.ShowMessage(mGrid, "请先登录", "icon_warning.png");
                return;
            }
            try
            {
                // Every item is a ComboBoxItem whose Tag is a boxed int, and index 0 is
                // preselected, so this unboxing cast has a value to read.
                int months = (int)((ComboBoxItem)mMonthsBox.SelectedItem).Tag;
                var result = await mApiHelper.PostUrlAsync<JObject>(ApiConfig.Api_BuyWPFVip(), new { Token = mToken, months });
                if (result?.Status != ApiStatusCode.Status_Success || result.obj == null)
                {
                    PopupHelper.ShowMessage(mGrid, string.IsNullOrEmpty(result?.Msg) ? "创建订单失败" : result.Msg, "icon_warning.png");
                    return;
                }
                // Each purchase replaces the stored order number, so the payment check only ever
                // queries the most recent order.
                mOrderNo = result.obj["order_no"]?.ToString() ?? "";
                string payUrl = result.obj["pay_url"]?.ToString() ?? "";
                mOrderText.Text = "订单号：" + mOrderNo + "\r\n金额：" + result.obj["amount"] + " 元\r\n请在打开的页面中完成支付，支付后点击“查询支付结果”。";
                // The button stays collapsed until an order exists, so a payment check is not
                // offered before any order number is stored.
                mPayStatusBtn.Visibility = Visibility.Visible;
                if (payUrl != "")
                {
                    // UseShellExecute must be true so the shell opens the URL in the default
                    // browser. On .NET Core and later it defaults to false, and the URL would be
                    // treated as a program path and fail to start.
                    Process.Start(new ProcessStartInfo(payUrl) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("创建会员订单失败，原因：" + ex.ToString(), LogType.LogErr);
                PopupHelper.ShowMessage(mGrid, "网络异常，请稍后再试", "icon_warning.png");
            }
        }

        /// <summary>
        /// 查询订单是否已支付
        /// </summary>
        private async void PayStatusBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = await mApiHelper.PostUrlAsync<JObject>(ApiConfig.Api_TransactionDetailManage(), new { Token = mToken, order_no = mOrderNo });
                // Only a real JSON boolean true counts as paid. A missing field, a null or a
                // string such as "true" is reported as unpaid. The type check runs first so the
                // cast cannot throw.
                if (result?.Status == ApiStatusCode.Status_Success && result.obj?["paid"]?.Type == JTokenType.Boolean && (bool)result.obj["paid"]!)
                {
                    PopupHelper.ShowMessage(mGrid, "支付成功，会员期限将在稍后更新", "icon_success.png");
                }
                else
                {
                    PopupHelper.ShowMessage(mGrid, "订单尚未支付", "icon_warning.png");
                }
            }
            catch (Exception ex)
            {
                LogUtils.LogInfo("查询会员订单失败，原因：" + ex.ToString(), LogType.LogErr);
                PopupHelper.ShowMessage(mGrid, "网络异常，请稍后再试", "icon_warning.png");
            }
        }
    }
}
