/*
 * Serves as a test fixture for the script. The constructor blocks until the script's port accepts
 * TCP connections. Call sends GET or POST requests under the site address, and Dispose kills the
 * process. xUnit builds one per collection through StandInCollection.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Shadowsocks.Tests
{
    // Runs stubs/service.py on the port that App.config points the program at.
    public class StandIn : IDisposable
    {
        public static readonly Uri SITE = new Uri(ConfigurationManager.AppSettings["serviceSite"]);
        private readonly Process process;

        public StandIn()
        {
            string script = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs", "service.py");
            process = Process.Start(new ProcessStartInfo("python3", "\"" + script + "\" " + SITE.Port) { UseShellExecute = false });
            // Retries every 100 ms. Once tries reaches 50 the filter no longer matches, so the
            // 51st failure escapes as a SocketException, about five seconds in.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", SITE.Port).Close();
                    return;
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static string Call(string path, string body = null)
        {
            using (WebClient client = new WebClient())
            {
                Uri uri = new Uri(SITE, path);
                // A null body sends a GET, and any other body, even an empty one, is sent as a
                // POST by UploadString.
                return body == null ? client.DownloadString(uri) : client.UploadString(uri, body);
            }
        }

        public void Dispose()
        {
            process.Kill();
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
