/*
 * Talks to the VPN service's HTTP API and keeps the paid part of the shadowsocks server list in
 * the current Configuration in step with it. userLogin is the entry point: it sends the
 * credentials and device id, stores the returned level and expiry, then either calls
 * updateHostList or strips every server marked isPaid. updateHostList checks a host-list version
 * and, when needed, starts an asynchronous download that http_DownloadStringCompleted applies,
 * regroups with randomServerListByCountryCode and saves. Every request to ss-api.php is obscured
 * the same way, each character shifted up by one and then Base64-encoded, and the host list comes
 * back XOR-encrypted. The shared state is Program.MainController's current Configuration, mutated
 * in place, and network or parse failures are swallowed, leaving it as it stood when the failure
 * happened.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Shadowsocks.Model;
using Shadowsocks;
using System.Management;
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Shadowsocks.Util
{
    public static class AFEUtil
    {
        /// <summary>
        /// Each URL constant below is concatenated from MY_SITE when compiled, so the serviceSite
        /// setting reaches only code that builds its address from SITE.
        /// </summary>
        private const string MY_SITE = "https://www.vpn-service.example/";
        // The service's address: the App.config setting serviceSite, else MY_SITE.
        private static readonly string SITE = System.Configuration.ConfigurationManager.AppSettings["serviceSite"] ?? MY_SITE;

        public const string URL_API = "https://www.vpn-service.example/ss-api.php";
        //SHADOWSOCKS FOR WINDOWS
        private const string URL_UPDATE_APP_VERSION = MY_SITE + "ss-api.php?extra=obtetro&action=ssversion";
        
        //for v4.0.10
        private const string URL_UPDATE_APP_VERSION_APP_STORE = MY_SITE + "ss-api.php?extra=obtetro&action=ssversionappstore";

        private const string URL_REGISTER_DEVICEUUID_OR_UPDATE_TIME = MY_SITE + "ss-api.php?extra=obtetro&action=registeruuidorupdate";
        private const string URL_REGISTER_LOGINIP = MY_SITE + "ss-api.php?extra=obtetro&action=rip";

        private const string URL_SERVER_DATE = MY_SITE + "ss-api.php?extra=obtetro&action=serverdate";
        private const string URL_HELP = MY_SITE + "help.php";
        private const string URL_HELP_CN = MY_SITE + "help-cn.php";
        private const string URL_PAGE_SIGNUP = MY_SITE + "myaccount.php?page=signup";
        private const string URL_PAGE_RESET_PASSWORD = MY_SITE + "myaccount.php?page=reset";
        private const string URL_PAGE_LOGIN = MY_SITE + "login.php";
        private const string URL_USER_LOGIN = MY_SITE + "ss-api.php?extra=obtetro&action=userloginwin";
        private const string URL_CONTACTUS = MY_SITE + "about.php";
        private const string URL_NOTICE = MY_SITE + "ss-api.php?extra=obtetro&action=ssnotice";

        private const string URL_UPDATE_DEVICE_EXPIRE_DATE = MY_SITE + "ss-api.php";
        private const string URL_UPDATE_USER_EXPIRE_DATE = MY_SITE + "ss-api.php";
        private const string URL_UPLOAD_ORDER = MY_SITE + "ss-api.php";


        /// <summary>
        /// Returns a per-machine id, cached in the current configuration's deviceUUID once found:
        /// first the ProcessorID of the first processor WMI reports, else the volume serial number
        /// of drive C, else a fresh GUID.
        /// </summary>
        public static string getDeviceUUID()
        {
            // A cached value is reused; an empty string counts as not yet found, so the WMI
            // lookups run again.
            if(Program.MainController.GetCurrentConfiguration().deviceUUID != string.Empty)
            {
                return Program.MainController.GetCurrentConfiguration().deviceUUID;
            }
            try
            {
                string cpuId = string.Empty;
                System.Management.ManagementClass mc = new System.Management.ManagementClass("win32_processor");
                System.Management.ManagementObjectCollection cpus = mc.GetInstances();

                // Only the first processor is read; if WMI lists none, cpuId stays empty and that
                // empty string is cached and returned, so the next call queries again.
                foreach (ManagementObject mo in cpus)
                {
                    // A missing property or null value throws here, which drops into the
                    // disk-serial fallback.
                    cpuId = mo.Properties["processorID"].Value.ToString();
                    break;
                }
                Program.MainController.GetCurrentConfiguration().deviceUUID = cpuId;

                return cpuId;
            }
            catch
            {
                // Second fallback reads the volume serial of C through WMI; any failure there
                // falls through to a new GUID, which is cached so later calls in this run return
                // the same one.
                try
                {
                    //使用分区ID 获取硬盘序列号
                    string strDriveLetter = "C";//盘符
                    //初始化ManagementObject类
                    ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + strDriveLetter + ":\"");
                    disk.Get();//获取磁盘参数信息
                                //输出卷序列号
                    string id =  disk["VolumeSerialNumber"].ToString();

                    //获取硬盘 volumer serail number
                    Program.MainController.GetCurrentConfiguration().deviceUUID = id;
                    return id;
                }
                catch
                {
                    //使用guid代替
                    Program.MainController.GetCurrentConfiguration().deviceUUID = System.Guid.NewGuid().ToString();
                    return Program.MainController.GetCurrentConfiguration().deviceUUID;
                }
            }
        }

        public static string getPublicIP()
        {
            string VisitorsIPAddr = "0.0.0.0";
            try
            {
                using (WebClient client = new WebClient())
                {
                    VisitorsIPAddr = client.DownloadString(new Uri(System.Configuration.ConfigurationManager.AppSettings["publicIPUrl"] ?? "https://icanhazip.com/"));
                }
                return VisitorsIPAddr.Replace("\n", "");
            }
            catch
            {
                return "0.0.0.0";
            }
        }

        /// <summary>
        /// XORs the UTF-8 bytes of plain with the key's characters, repeating the key as often as
        /// needed, and returns Base64; decrypt undoes it with the same key. Example: "AB" with key
        /// "k" gives 0x41^0x6B=0x2A and 0x42^0x6B=0x29, Base64 "Kik=". Each key character must be
        /// at most U+00FF, or Convert.ToByte throws.
        /// </summary>
        public static string encrypt(string plain, string key)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(plain);
            int ptrPlain = 0;
            // The outer loop restarts the key at index 0 each time the inner loop has used all of
            // it, while ptrPlain keeps counting through the bytes.
            while (ptrPlain < plainBytes.Length)
            {
                for (int ptrKey = 0; ptrKey < key.Length && ptrPlain < plainBytes.Length; ptrPlain++, ptrKey++)
                {
                    plainBytes[ptrPlain] ^= Convert.ToByte(key[ptrKey]);
                }
            }
            return Convert.ToBase64String(plainBytes, 0, plainBytes.Length);
        }

        /// <summary>
        /// Inverse of encrypt: Base64-decodes, XORs with the key cyclically in the same way, and
        /// reads the bytes back as UTF-8; input that is not valid Base64 throws FormatException.
        /// </summary>
        public static string decrypt(string encrypt, string key)
        {
            byte[] encryptBytes = Convert.FromBase64String(encrypt);

            int ptrPlain = 0;
            while (ptrPlain < encryptBytes.Length)
            {
                for (int ptrKey = 0; ptrKey < key.Length && ptrPlain < encryptBytes.Length; ptrKey++)
                {
                    encryptBytes[ptrPlain++] ^= Convert.ToByte(key[ptrKey]);
                }
            }
            return Encoding.UTF8.GetString(encryptBytes);
        }

        /// <summary>
        /// Shifts every character up by one code point, Base64-encodes the UTF-8 result and
        /// prepends a copy of its first five characters; strings shorter than five come back
        /// unchanged. Example: "hello" becomes "ifmmp", Base64 "aWZtbXA=", result "aWZtbaWZtbXA=".
        /// Request builders call Substring(5) on the result to send only the Base64 part.
        /// </summary>
        public static string simpleEncrpt(string plain)
        {
            if (plain.Length < 5) return plain;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < plain.Length; i++)
            {
                sb.Append(Convert.ToChar(plain[i] + 1));
            }
            string temp = Base64Encode(sb.ToString());

            // The five-character prefix is padding that simplyDecrypt skips; the real encoding
            // starts at index 5.
            return temp.Substring(0, 5) + temp;//id from 5
        }

        /// <summary>
        /// Reverses simpleEncrpt: skips the five prefix characters, Base64-decodes and shifts each
        /// character down by one, so "aWZtbaWZtbXA=" returns "hello". Inputs shorter than five come
        /// back unchanged; any longer input must hold valid Base64 after the prefix, or
        /// FormatException is thrown.
        /// </summary>
        public static string simplyDecrypt(string encrypt)
        {
            if (encrypt.Length < 5) return encrypt;

            string b = Base64Decode(encrypt.Substring(5));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < b.Length; i++)
            {
                sb.Append(Convert.ToChar(b[i] - 1));
            }
            return sb.ToString();
        }

        public static string Base64Decode(string base64string)
        {
            byte[] data = Convert.FromBase64String(base64string);
            return Encoding.UTF8.GetString(data);
        }

        public static string Base64Encode(string plain)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(plain);
            return Convert.ToBase64String(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// getV1, getV2 and getV3 are concatenated in that order to form the XOR key
        /// http_DownloadStringCompleted passes to decrypt; changing any of them breaks decoding of
        /// the host list.
        /// </summary>
        private static string getV1()
        {
            string d = "l" + "o" + "v" + "e";

            return d;
        }
        private static string getV2()
        {
            string d = "n" + "e" + "v" + "e" + "r";

            return d;
        }

        private static string getV3()
        {
            string d = "f" + "a" + "i" + "l" + "s";
            return d;
        }

       /// <summary>
       /// Sends the stored credentials (kept simpleEncrpt-encoded in config, so decoded here) and
       /// currentLevel to the hostsversionwin action and parses the reply as a 16-bit version
       /// number. When a refresh is needed it starts an asynchronous download handled by
       /// http_DownloadStringCompleted, so it returns before the list is applied. Every exception,
       /// including a non-numeric reply that Convert.ToInt16 rejects, is swallowed.
       /// </summary>
       public static void updateHostList( Configuration config)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    string parameter = "extra=obtetro&action=hostsversionwin";
                    parameter += "&email=" + AFEUtil.simplyDecrypt(config.email);
                    parameter += "&password=" + AFEUtil.simplyDecrypt(config.password);
                    parameter += "&cl=" + config.currentLevel.ToString();
                    // simpleEncrpt followed by Substring(5) yields Base64 of the character-shifted
                    // query, which is sent as the whole query string.
                    parameter = AFEUtil.simpleEncrpt(parameter).Substring(5);

                    string url = SITE + "ss-api.php?" + parameter;
                    string response = client.DownloadString(new Uri(url));

                    Int16 hostListVersionNumber = Convert.ToInt16(response);
                    // A new version, or none of its servers held since they were dropped at a logoff or expiry.
                    if (hostListVersionNumber != config.currentHostVersion || !config.configs.Exists(s => s.isPaid))//需要更新
                    {
                        WebClient client2 = new WebClient();
                        string parameter2 = "extra=obtetro&action=hostswin";
                        parameter2 += "&email=" + AFEUtil.simplyDecrypt(config.email);
                        parameter2 += "&password=" + AFEUtil.simplyDecrypt(config.password);
                        parameter2 += "&cl=" + config.currentLevel.ToString();
                        parameter2 = AFEUtil.simpleEncrpt(parameter2).Substring(5);

                        string url2 = AFEUtil.SITE  +"ss-api.php?" + parameter2;
                      
                        client2.DownloadStringCompleted += http_DownloadStringCompleted;
                        // The version travels as the async user state so the completion handler
                        // can record it only after the list has been applied.
                        client2.DownloadStringAsync(new Uri(url2), hostListVersionNumber);
                    }

                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Decrypts the downloaded body with the XOR key, deserializes a list of PaidServer entries
        /// and replaces every paid server in the current configuration with servers built from
        /// them. Reading e.Result throws when the download failed or was cancelled, so a failed
        /// request changes nothing and currentHostVersion keeps its old value.
        /// </summary>
        static void http_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                string plain = AFEUtil.decrypt(e.Result, AFEUtil.getV1() + AFEUtil.getV2() + AFEUtil.getV3());

                List<PaidServer> list = JsonConvert.DeserializeObject<List<PaidServer>>(plain);

                // All paid servers are removed before the entries are applied, so the result holds
                // only what this response lists; free servers stay where they were.
                Configuration config = Program.MainController.GetCurrentConfiguration();
                //去除付费服务器
                for (int i = config.configs.Count - 1; i >= 0; i--)
                {
                      Server temp1 = config.configs[i];
                    if (temp1.isPaid)
                    {
                        config.configs.RemoveAt(i);
                    }
                }


                //依次处理收到的主机列表
                foreach (PaidServer ps in list)
                {
                    // The action is compared trimmed and lower-cased. Since paid servers were
                    // cleared above, a delete or a host match can only hit servers added earlier
                    // from this same response, so a later entry for a host replaces an earlier
                    // one.
                    if (ps.action.Trim().ToLower() == "delete")
                    {
                        for (int i = config.configs.Count - 1; i >= 0; i--)
                        {
                            Server temp1 = config.configs[i];
                            if (temp1.isPaid && temp1.server.Trim() == ps.host.Trim())
                            {
                                config.configs.Remove(temp1);
                            }
                        }
                    }
                    else
                    {
                        Server theServer = null;
                        //在本地根目录中查找
                        for (int i = config.configs.Count - 1; i >= 0; i--)
                        {
                            Server server1 = config.configs[i];
                            if (server1.isPaid && server1.server.Trim() == ps.host.Trim())
                            {
                                theServer = server1;
                                config.configs.Remove(server1);
                            }
                        }
                        // A matched server object is reused with every field overwritten; plugin
                        // settings are always cleared, and the server is appended at the end of
                        // the list.
                        if (theServer == null)
                        {
                            theServer = new Server();
                        }
                        theServer.isPaid = true;
                        theServer.server = ps.host;
                        theServer.server_port = ps.port;
                        theServer.password = ps.password;
                        theServer.method = ps.encryptMethod;
                        theServer.plugin = string.Empty;
                        theServer.plugin_opts = string.Empty;
                        theServer.remarks = ps.remarks;
                        theServer.remarksCN = ps.remarksCN;
                        theServer.countryCode = ps.countryCode;
                        config.configs.Add(theServer);
                    }
                }

                // Reorders config.configs in place: free servers first, then paid ones grouped by
                // country and renumbered.
                AFEUtil.randomServerListByCountryCode();

                // The version is recorded only once its list is in hand, so a failed download is tried again.
                config.currentHostVersion = (Int16)e.UserState;
                // SaveServers persists the rebuilt list, then the selection is re-applied at the
                // stored position config.index.
                Program.MainController.SaveServers(config.configs, config.localPort);
                Program.MainController.SelectServerIndex(config.index);

            }
            catch (Exception ee)
            {

            }

        }

        static void parseText()
        {
        }

        /// <summary>
        /// An empty email or password strips every paid server from memory and returns without
        /// contacting the service or saving. Otherwise it sends the trimmed, lower-cased email,
        /// trimmed password, os and the device id; the reply's expireDate, level, isValidUser and
        /// isExpired drive the rest. Any failure is swallowed, keeping whatever changes were
        /// already made.
        /// </summary>
        public static void userLogin(string email, string password)
        {

            if (email == string.Empty || password == string.Empty)
            {
                Configuration config = Program.MainController.GetCurrentConfiguration();
                //去除付费服务器
                for (int i = config.configs.Count - 1; i >= 0; i--)
                {
                    Server temp1 = config.configs[i];
                    if (temp1.isPaid)
                    {
                        config.configs.Remove(temp1);
                    }
                }

                return;
            }

            // May run the WMI lookups on first use.
            string deviceUUID = AFEUtil.getDeviceUUID();

            string parameter = "extra=obtetro&action=userloginwin";
            parameter += "&email=" + email.Trim().ToLower();
            parameter += "&password=" + password.Trim();
            parameter += "&os=windows";
            parameter += "&uuid=" + deviceUUID;


            parameter = AFEUtil.simpleEncrpt(parameter).Substring(5);

            string url = SITE + "ss-api.php?" + parameter;


            try
            {
                string response = string.Empty;
                using (WebClient client = new WebClient())
                {
                    response = client.DownloadString(new Uri(url));
                }
                // The reply has the simpleEncrpt layout, five throwaway characters then Base64,
                // but without the character shift, so it is read with Base64Decode rather than
                // simplyDecrypt.
                response = response.Substring(5);
                string plain = AFEUtil.Base64Decode(response);

                dynamic recent = JsonConvert.DeserializeObject(plain);
           

                Configuration config = Program.MainController.GetCurrentConfiguration();

                // The expiry date is kept simpleEncrpt-encoded in the configuration; a date string
                // shorter than five characters is stored as is.
                config.expireDate = AFEUtil.simpleEncrpt((string)recent.expireDate);
                config.currentLevel = (int)recent.level;



                // A valid, non-expired account triggers the version check, and updateHostList
                // reads the credentials from config, not from these parameters; otherwise paid
                // servers are removed.
                if ((int)recent.isValidUser != 0 && recent.isExpired == 0)//不过期
                {
                    AFEUtil.updateHostList(config);
                }
                else
                {
                    for (int i = config.configs.Count - 1; i >= 0; i--)
                    {
                        Server temp1 = config.configs[i];
                        if (temp1.isPaid)
                        {
                            config.configs.Remove(temp1);
                        }
                    }
                }

                // Saves at once; a host list being fetched arrives later and is saved by
                // http_DownloadStringCompleted.
                Program.MainController.SaveConfig(Program.MainController.GetCurrentConfiguration());

            }
            catch
            { }
        }

        /// <summary>
        /// Free servers keep their relative order at the front; paid servers follow in groups by
        /// countryCode, ordered by where each country first appears, each group passed through
        /// Shuffle. In a group of two or more, digits are stripped from remarks and remarksCN and a
        /// running number from 1 is appended; single-server groups keep their names. Example: F
        /// (free), A (US), B (JP), C (US) can become F, C, A, B, with C numbered 1 and A numbered
        /// 2. Lists of two or fewer servers are left untouched.
        /// </summary>
        public static void randomServerListByCountryCode()
        {
            Configuration currentConfig = Program.MainController.GetCurrentConfiguration();
            if (currentConfig == null)
            {
                return;
            }
            if (currentConfig.configs == null)
            {
                return;
            }
            if (currentConfig.configs.Count <= 2)
            {
                return;
            }

            List<Server> serverList = currentConfig.configs;
            List<Server> newList = new List<Server>();
            List<Server> countryList = new List<Server>();

            string tempCountryCode = "";

            //将local 服务器移入new list
            for (int i = 0; i < serverList.Count; i++)
            {
                Server server = currentConfig.configs[i];
                if (!server.isPaid)
                {
                    newList.Add(server);
                }
            }
            // serverList is the same list object as config.configs, and after this it holds only
            // paid servers.
            serverList.RemoveAll(t => newList.Contains(t));

            while (serverList.Count > 0)
            {
                Server server = serverList[0];
                if (server != null)
                {
                    tempCountryCode = server.countryCode;

                    for (int i = 0; i < serverList.Count; i++)
                    {
                        Server server2 = serverList[i];
                        if (server2.isPaid && server2.countryCode == tempCountryCode)
                        {
                            countryList.Add(server2);
                        }
                    }

                    // Each pass with a non-null head removes serverList[0] together with every
                    // server of its country, which shrinks the list.
                    serverList.RemoveAll(t => countryList.Contains(t));

                    countryList.Shuffle();

                    if (countryList.Count > 1)
                    {
                        int no = 1;
                        for (int i = 0; i < countryList.Count; i++)
                        {
                            Server server3 = countryList[i];
                            if (server3 != null)
                            {
                                server3.remarks = Regex.Replace(server3.remarks, @"\d", "");
                                server3.remarksCN = Regex.Replace(server3.remarksCN, @"\d", "");

                                server3.remarks += no.ToString();
                                server3.remarksCN += no.ToString();
                                no++;
                            }
                        }
                    }

                    newList.AddRange(countryList);
                    countryList.Clear();
                }
            }
            // serverList is empty here, so the rebuilt order refills config.configs without
            // replacing the list object.
            serverList.AddRange(newList);
        }

        /// <summary>
        /// Reports this device to the service: uuid, fixed app version, OS version, culture name,
        /// base UTC offset in hours, zero traffic counters and the public IP. A null or empty id
        /// sends nothing. Blocks for two HTTP requests, getPublicIP first, ignores the reply and
        /// swallows failures.
        /// </summary>
        public static void registerDeviceUUID(string deviceUUID)
        {
            string parameter;
            if (deviceUUID == null || deviceUUID == string.Empty)
            {
                return;
            }

            parameter = "extra=obtetro&action=registeruuidorupdate3";
            parameter += "&platform=windows";
            parameter += "&uuid=" + deviceUUID;
            parameter += "&appVersion=4.0.10";
            parameter += "&osVersion=WIN-" + System.Environment.OSVersion.Version;
            parameter += "&deviceLanguage=" + System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            // BaseUtcOffset excludes daylight saving, so UTC+5:30 sends 5.5 all year; the number
            // is formatted with the current culture.
            parameter += "&deviceTimezone=" + TimeZoneInfo.Local.BaseUtcOffset.TotalHours.ToString();
            parameter += "&dataSent=0";
            parameter += "&dataReceived=0";
            parameter += "&deviceInfo=0";
            parameter += "&lip=" + getPublicIP();//lip


            // Same encoding as simpleEncrpt(...).Substring(5): each character shifted up by one,
            // then Base64, with no prefix.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < parameter.Length; i++)
            {
                sb.Append(Convert.ToChar(parameter[i] + 1));
            }
            parameter = sb.ToString();
            parameter = AFEUtil.Base64Encode(parameter);

            string url = SITE + "ss-api.php?" + parameter;

           
            try
            {
                string temp = string.Empty;
                using (WebClient client = new WebClient())
                {
                    temp = client.DownloadString(new Uri(url));
                }
                
                

            }
            catch (System.Exception e)
            {
            }
        }

      

        /// <summary>
        /// Tells the service the app is exiting for this device id, using the same shifted-Base64
        /// query; a null or empty id sends nothing, the request blocks, and its reply and any
        /// failure are ignored.
        /// </summary>
        public static void eventExitApp(string deviceUUID)
        {
            if (deviceUUID == null || deviceUUID == string.Empty)
            {
                return;
            }

            string parameter = "extra=obtetro&action=eventexit";
            parameter += "&uuid=" + deviceUUID;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < parameter.Length; i++)
            {
                sb.Append(Convert.ToChar(parameter[i] + 1));
            }
            parameter = sb.ToString();
            parameter = AFEUtil.Base64Encode(parameter);

            string url = SITE + "ss-api.php?" + parameter;

            try
            {
                string temp = string.Empty;
                using (WebClient client = new WebClient())
                {
                    temp = client.DownloadString(new Uri(url));
                }
            }
            catch (System.Exception e)
            {
                //DO nothing, because the main thread is on exit.
            }
        }
    }
}
