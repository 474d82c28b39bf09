/*
 * Holds the program's single Configuration and keeps it as gui-config.json. The constructor reads
 * that file, or starts from defaults when it is absent. Each change method edits the held object
 * and then writes all of it back as indented JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;
using Shadowsocks.Model;

namespace Shadowsocks.Controller
{
    public class ShadowsocksController
    {
        // The configuration is kept as JSON beside the program.
        public static readonly string CONFIG_FILE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gui-config.json");

        private Configuration _config;

        public ShadowsocksController()
        {
            _config = File.Exists(CONFIG_FILE)
                ? JsonConvert.DeserializeObject<Configuration>(File.ReadAllText(CONFIG_FILE))
                : new Configuration();
        }

        /// <summary>
        /// Returns the held object itself, so callers edit it in place and then call SaveConfig to
        /// write it out.
        /// </summary>
        public Configuration GetCurrentConfiguration()
        {
            return _config;
        }

        public void SaveServers(List<Server> servers, int localPort)
        {
            _config.configs = servers;
            _config.localPort = localPort;
            SaveConfig(_config);
        }

        public void SelectServerIndex(int index)
        {
            _config.index = index;
            SaveConfig(_config);
        }

        public void SaveConfig(Configuration config)
        {
            // Replacing the field means later GetCurrentConfiguration calls return the object
            // passed here.
            _config = config;
            File.WriteAllText(CONFIG_FILE, JsonConvert.SerializeObject(config, Formatting.Indented));
        }
    }
}
