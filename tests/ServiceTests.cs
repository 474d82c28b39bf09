/*
 * Drives the program against the service script that StandIn runs. Logins go through the real
 * LoginForm button. The host list is encrypted with a key built from AFEUtil's private getV
 * methods. Results are read back from gui-config.json or from the script's test paths.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shadowsocks.Controller;
using Shadowsocks.Model;
using Shadowsocks.Util;
using Shadowsocks.View;
using Xunit;

namespace Shadowsocks.Tests
{
    /// <summary>
    /// This collection shares one StandIn fixture, started before the first test here and disposed
    /// after the last.
    /// </summary>
    [Collection("stand-in")]
    public class ServiceTests
    {
        // The login form's Login button, with the fields as the user types them.
        static void Login(string email, string password)
        {
            using (LoginForm form = new LoginForm())
            {
                form.Show();
                Fresh.Find(form, "textEmail").Text = email;
                Fresh.Find(form, "textPassword").Text = password;
                ((Button)Fresh.Find(form, "buttonLogin")).PerformClick();
            }
        }

        static string Key()
        {
            // Joins what getV1, getV2 and getV3 return, in that order, reaching them by reflection
            // because they are not public.
            return string.Concat(new[] { "getV1", "getV2", "getV3" }.Select(name =>
                typeof(AFEUtil).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null)));
        }

        static PaidServer Host(string action, string host, string countryCode)
        {
            return new PaidServer { action = action, host = host, port = 8388, password = "p", encryptMethod = "aes-256-gcm", remarks = countryCode, remarksCN = countryCode, countryCode = countryCode };
        }

        [Fact]
        public void UnpaidOrWrongAccountKeepsNoPaidServer()
        {
            Configuration config = Fresh.Config();
            config.currentLevel = 3;
            config.configs.AddRange(new[] { new Server(), Fresh.Paid("US", "US") });

            // After this login, the asserts expect the email and expiry stored encoded, the level
            // reset from 3 to 0 and every paid server dropped.
            Login("user@example.com", "secret123");

            Assert.Equal("user@example.com", AFEUtil.simplyDecrypt(config.email));
            Assert.Equal("2020-01-01 00:00:00", AFEUtil.simplyDecrypt(config.expireDate));
            Assert.Equal(0, config.currentLevel);
            Assert.DoesNotContain(config.configs, s => s.isPaid);

            config.configs.Add(Fresh.Paid("US", "US"));
            Login("user@example.com", "wrong password");
            Assert.DoesNotContain(config.configs, s => s.isPaid);
        }

        // The saved configuration once it holds count servers: the host list comes in asynchronously,
        // through the form's message loop.
        static Configuration Saved(int count)
        {
            Configuration saved = null;
            // Polls at most 100 times, 100 ms apart, so for about ten seconds. If the count never
            // matches, it returns the last read and the caller's asserts fail.
            for (int tries = 0; tries < 100 && (saved == null || saved.configs.Count != count); tries++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
                saved = new ShadowsocksController().GetCurrentConfiguration();
            }
            return saved;
        }

        static void Paid(string hosts)
        {
            // Posts to the script's test/paid path the account details it should report: the
            // email, a far expiry, level 2 and the given hosts string, which the tests pass either
            // encrypted or unreadable.
            StandIn.Call("test/paid", JsonConvert.SerializeObject(new { email = "user@example.com", expireDate = "2099-12-31 23:59:59", level = 2, hosts }));
        }

        [Fact]
        public void PaidAccountGetsTheHostList()
        {
            Configuration config = Fresh.Config();
            // Adds one paid server whose server is "old" and one local server; the delete action
            // below names the host "old".
            config.configs.AddRange(new[] { Fresh.Paid("US", "old"), new Server { server = "local" } });

            // A list that can't be read leaves its version unrecorded, to be fetched again.
            Paid("broken");
            Login("user@example.com", "secret123");
            Assert.Equal(0, new ShadowsocksController().GetCurrentConfiguration().currentHostVersion);

            // Two US adds, one JP add and a delete of "old" should leave local plus us1, us2 and
            // jp1, which makes four servers.
            PaidServer[] hosts = { Host("add", "us1", "US"), Host("delete", "old", "US"), Host("add", "jp1", "JP"), Host("add", "us2", "US") };
            Paid(AFEUtil.encrypt(JsonConvert.SerializeObject(hosts), Key()));
            Login("user@example.com", "secret123");

            Configuration saved = Saved(4);
            Assert.Equal(new[] { "local", "us1", "us2", "jp1" }.OrderBy(h => h), saved.configs.Select(s => s.server).OrderBy(h => h));
            Assert.Equal("local", saved.configs[0].server);
            // The two US hosts are numbered US1 and US2, while the single JP host keeps its remark
            // "JP".
            Assert.Equal(new[] { "JP", "US1", "US2" }, saved.configs.Skip(1).Select(s => s.remarks).OrderBy(r => r));
            Assert.Equal(2, saved.currentLevel);
            Assert.Equal("2099-12-31 23:59:59", AFEUtil.simplyDecrypt(saved.expireDate));

            // A logoff drops the list; logging in again brings it back at the same version.
            Login("user@example.com", string.Empty);
            Login("user@example.com", "secret123");
            Assert.Equal(4, Saved(4).configs.Count);
        }

        [Fact]
        public void DeviceRegistrationAndExitReachTheService()
        {
            Fresh.Config();
            // Registration runs before Quit so that the script receives both events; the uuid is
            // read back from the configuration that getDeviceUUID filled in.
            AFEUtil.registerDeviceUUID(AFEUtil.getDeviceUUID());
            string uuid = Program.MainController.GetCurrentConfiguration().deviceUUID;

            // The tray menu's Quit.
            NotifyIcon icon = (NotifyIcon)typeof(MenuViewController).GetField("notifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new MenuViewController());
            // MenuItems[1] is Quit, the second item that MenuViewController builds.
            icon.ContextMenu.MenuItems[1].PerformClick();

            JArray devices = JArray.Parse(StandIn.Call("test/devices"));
            // The registration must carry the stored uuid and the loopback address as lip.
            Assert.Contains(devices, d => (string)d["action"] == "registeruuidorupdate3" && (string)d["uuid"] == uuid && (string)d["lip"] == "127.0.0.1");
            Assert.Contains(devices, d => (string)d["action"] == "eventexit" && (string)d["uuid"] == uuid);
        }

        [Fact]
        public void AccountDialogLoadsThePicture()
        {
            Fresh.Config();
            // Opened a third time, the dialog would wait on the host's two connections if it kept them.
            for (int opened = 0; opened < 3; opened++)
            {
                using (FormIAP form = new FormIAP(false))
                {
                    form.Show();
                    Assert.NotNull(((PictureBox)Fresh.Find(form, "pictureContactus")).Image);
                }
            }
        }
    }
}
