namespace Shadowsocks.Model
{
    // One entry of the service's host list, as it is sent (see AFEUtil.http_DownloadStringCompleted).
    public class PaidServer
    {
        public string action;
        public string host;
        public int port;
        public string password;
        public string encryptMethod;
        public string remarks;
        public string remarksCN;
        public string countryCode;
    }
}
