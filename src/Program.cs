/*
 * Starts the tray application. It loads the configuration, builds the tray menu and registers the
 * device. It then either logs in with the saved account or opens the login form. Application.Run
 * has no main window, so the program lives until Application.Exit.
 */
using System;
using System.Windows.Forms;

using Shadowsocks.Controller;
using Shadowsocks.Model;
using Shadowsocks.Util;
using Shadowsocks.View;

namespace Shadowsocks
{
    public static class Program
    {
        public static ShadowsocksController MainController;
        public static MenuViewController MenuController;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            MainController = new ShadowsocksController();
            MenuController = new MenuViewController();

            // Registers this device; the save keeps the id that getDeviceUUID made.
            Configuration config = MainController.GetCurrentConfiguration();
            AFEUtil.registerDeviceUUID(AFEUtil.getDeviceUUID());
            MainController.SaveConfig(config);

            if (config.email != string.Empty)
            {
                // The email and password are saved encoded, so they are decoded before the login.
                AFEUtil.userLogin(AFEUtil.simplyDecrypt(config.email), AFEUtil.simplyDecrypt(config.password));
            }
            else
            {
                MenuController.ShowLoginForm(false);
            }

            Application.Run();
        }
    }
}
