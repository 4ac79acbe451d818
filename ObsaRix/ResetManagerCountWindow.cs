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
    /// 修改管理员的用户名与密码（网站后台登录用）
    /// </summary>
    public class ResetManagerCountWindow : Window
    {
        private readonly Grid mGrid = new Grid();
        private readonly UserInfoBLL mUserInfoBLL;
        private readonly UserInfoModel? mAdmin;
        private readonly TextBox mNameBox;
        private readonly PasswordBox mPwdBox;
        private readonly PasswordBox mPwdBox2;

        public ResetManagerCountWindow()
        {
            mUserInfoBLL = new UserInfoBLL(new DataHelper20251029(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Website", "ObsaRix.db")));
            mAdmin = mUserInfoBLL.GetAdminModel();

            Title = "修改密码";
            Width = 360;
            Height = 320;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = Brushes.White;
            Content = mGrid;

            var formMaker = new FormMaker(ColorManager.ColorBasic, ColorManager.ColorBorder);
            double left = 20, w = 300, h = 40;
            var nameInput = formMaker.CreateIconInput("icon_user.png", 20, 8, left, 30, w, h, out mNameBox);
            var pwdInput = formMaker.CreateIconPwdInput("icon_pwd.png", "新密码", 20, 8, left, 90, w, h, out mPwdBox);
            var pwdInput2 = formMaker.CreateIconPwdInput("icon_pwd.png", "再次输入新密码", 20, 8, left, 150, w, h, out mPwdBox2);
            var saveBtn = formMaker.CreateBtn(14, "保存", left, 210, 8, w, h, "#ffffff", ColorManager.ColorBasic, ColorManager.ColorBasic);
            saveBtn.Click += SaveBtn_Click;
            foreach (FrameworkElement element in new FrameworkElement[] { nameInput, pwdInput, pwdInput2, saveBtn })
            {
                element.HorizontalAlignment = HorizontalAlignment.Left;
                element.VerticalAlignment = VerticalAlignment.Top;
                mGrid.Children.Add(element);
            }
            mNameBox.MaxLength = 20;
            mNameBox.Text = mAdmin?.ui_name ?? "";
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            string name = mNameBox.Text.Trim();
            if (mAdmin == null)
            {
                PopupHelper.ShowMessage(mGrid, "请先登录", "icon_warning.png");
                return;
            }
            if (name == "")
            {
                PopupHelper.ShowMessage(mGrid, "用户名不能为空", "icon_warning.png");
                return;
            }
            if (mPwdBox.Password == "")
            {
                PopupHelper.ShowMessage(mGrid, "密码不能为空", "icon_warning.png");
                return;
            }
            if (mPwdBox.Password != mPwdBox2.Password)
            {
                PopupHelper.ShowMessage(mGrid, "两次输入的密码不一致", "icon_warning.png");
                return;
            }
            mUserInfoBLL.UpdateNameAndPwd(Convert.ToInt32(mAdmin.ui_id), name, new JiaMi().Pwd(mPwdBox.Password));
            MessageBox.Show("修改成功", "提示");
            Close();
        }
    }
}
