using System.IO;
using System.Windows.Forms;
using Shadowsocks;
using Shadowsocks.Controller;
using Shadowsocks.Model;
using Xunit;

// The tests share Program.MainController and its file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shadowsocks.Tests
{
    static class Fresh
    {
        // A new controller on an empty configuration file, as the program starts it.
        public static Configuration Config()
        {
            File.Delete(ShadowsocksController.CONFIG_FILE);
            Program.MainController = new ShadowsocksController();
            return Program.MainController.GetCurrentConfiguration();
        }

        public static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }

        public static Server Paid(string countryCode, string remarks)
        {
            return new Server { isPaid = true, server = remarks, countryCode = countryCode, remarks = remarks, remarksCN = remarks };
        }
    }
}
