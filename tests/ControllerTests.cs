/*
 * Checks that controller changes survive a reload from gui-config.json, and that I18N switches
 * captions with the current thread's UI culture.
 */
using System.Globalization;
using System.Threading;
using Shadowsocks.Controller;
using Shadowsocks.Model;
using Xunit;

namespace Shadowsocks.Tests
{
    public class ControllerTests
    {
        [Fact]
        public void ConfigurationIsSavedAndLoadedAgain()
        {
            Configuration config = Fresh.Config();
            config.email = "encoded-email";
            Program.MainController.SaveConfig(config);
            Program.MainController.SaveServers(new System.Collections.Generic.List<Server> { Fresh.Paid("JP", "Tokyo") }, 1090);
            // SaveServers and SelectServerIndex each write the whole file, so the last write holds
            // the email, the port, the servers and the index together.
            Program.MainController.SelectServerIndex(1);

            // A second controller reads the file afresh, so the asserts test what was written
            // rather than the shared object.
            Configuration loaded = new ShadowsocksController().GetCurrentConfiguration();

            Assert.Equal("encoded-email", loaded.email);
            Assert.Equal(1090, loaded.localPort);
            Assert.Equal(1, loaded.index);
            Assert.Equal("Tokyo", Assert.Single(loaded.configs).remarks);
        }

        [Fact]
        public void CaptionsAreChineseUnderAChineseCulture()
        {
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("zh-CN");
                Assert.Equal("退出", I18N.GetString("Quit"));
                // A key missing from zh.txt comes back unchanged even under a Chinese culture.
                Assert.Equal("no caption", I18N.GetString("no caption"));
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal("Quit", I18N.GetString("Quit"));
            }
            finally
            {
                // The culture is restored so that later tests on this thread see the one they
                // started with.
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }
    }
}
