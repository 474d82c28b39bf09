/*
 * Holds one proxy entry in the saved list; isPaid marks the entries that a logoff or an unpaid
 * login removes, while unmarked entries stay.
 */
namespace Shadowsocks.Model
{
    public class Server
    {
        public bool isPaid;
        public string server = string.Empty;
        public int server_port;
        public string password = string.Empty;
        public string method = string.Empty;
        public string plugin = string.Empty;
        public string plugin_opts = string.Empty;
        public string remarks = string.Empty;
        public string remarksCN = string.Empty;
        public string countryCode = string.Empty;
    }
}
