/*
 * Owns the tray icon and its two-item menu. Account opens the account dialog and tells it whether
 * an email is saved. Quit reports the exit to the service, hides the icon and ends the message
 * loop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Shadowsocks.Controller;
using Shadowsocks.Util;

namespace Shadowsocks.View
{
    public class MenuViewController
    {
        private NotifyIcon notifyIcon;

        public MenuViewController()
        {
            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = SystemIcons.Application;
            notifyIcon.Text = "Shadowsocks";
            notifyIcon.ContextMenu = new ContextMenu(new MenuItem[] {
                new MenuItem(I18N.GetString("Account"), Account_Click),
                new MenuItem(I18N.GetString("Quit"), Quit_Click)
            });
            notifyIcon.Visible = true;
        }

        // isLogin: whether an account is signed in when the form is asked for.
        public void ShowLoginForm(bool isLogin)
        {
            new LoginForm().Show();
        }

        private void Account_Click(object sender, EventArgs e)
        {
            // An empty saved email means no account is signed in.
            bool isLogin = Program.MainController.GetCurrentConfiguration().email != string.Empty;
            new FormIAP(isLogin).Show();
        }

        private void Quit_Click(object sender, EventArgs e)
        {
            AFEUtil.eventExitApp(AFEUtil.getDeviceUUID());
            // Hiding the icon before Exit keeps it from lingering in the tray after the process
            // ends.
            notifyIcon.Visible = false;
            Application.Exit();
        }
    }
}
