/*
 * Holds the settings stored in gui-config.json: the server list, the selected index, the local
 * port (1080 unless set), the device id, the encoded account and its level and host-list version.
 */
using System.Collections.Generic;

namespace Shadowsocks.Model
{
    public class Configuration
    {
        public List<Server> configs = new List<Server>();
        public int index;
        public int localPort = 1080;
        public string deviceUUID = string.Empty;
        // email, password and expireDate are kept as AFEUtil.simpleEncrpt gives them.
        public string email = string.Empty;
        public string password = string.Empty;
        public string expireDate = string.Empty;
        public int currentLevel;
        public int currentHostVersion;
    }
}
