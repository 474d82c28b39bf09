/*
 * Checks AFEUtil helpers against a fresh configuration. It covers the two encodings
 * round-tripping, server lists being reordered and renumbered by country, the device id being made
 * once and stored, and a login with an empty field removing paid servers.
 */
using System.Linq;
using Shadowsocks.Model;
using Shadowsocks.Util;
using Xunit;

namespace Shadowsocks.Tests
{
    public class AFEUtilTests
    {
        [Fact]
        public void EncodingsRoundTripAndKeepShortStrings()
        {
            string encoded = AFEUtil.simpleEncrpt("user@example.com");
            Assert.NotEqual("user@example.com", encoded);
            Assert.Equal("user@example.com", AFEUtil.simplyDecrypt(encoded));
            // A four-character string comes back unchanged in both directions, so short values
            // pass through as they are.
            Assert.Equal("abcd", AFEUtil.simpleEncrpt("abcd"));
            Assert.Equal("abcd", AFEUtil.simplyDecrypt("abcd"));

            string plain = "[{\"host\":\"héllo\"}] longer than the key";
            // The text has a non-ASCII character and is longer than the key, so the round trip
            // covers both cases.
            Assert.Equal(plain, AFEUtil.decrypt(AFEUtil.encrypt(plain, "k3y"), "k3y"));
        }

        [Fact]
        public void ServersOrderedLocalFirstThenByCountryAndNumbered()
        {
            Configuration config = Fresh.Config();
            Server local = new Server { remarks = "home" };
            config.configs.AddRange(new[] { Fresh.Paid("US", "US 7"), local, Fresh.Paid("JP", "Tokyo"), Fresh.Paid("US", "US 9") });

            AFEUtil.randomServerListByCountryCode();

            Assert.Same(local, config.configs[0]);
            // After the local server, same-country servers sit together with the US group first.
            // The two US servers, first "US 7" and "US 9", become "US 1" and "US 2" in either
            // order, while the lone JP server keeps "Tokyo".
            Assert.Equal(new[] { "US", "US", "JP" }, config.configs.Skip(1).Select(s => s.countryCode));
            Assert.Equal(new[] { "US 1", "US 2" }, config.configs.Skip(1).Take(2).Select(s => s.remarks).OrderBy(r => r));
            Assert.Equal("Tokyo", config.configs[3].remarks);
        }

        [Fact]
        public void DeviceUUIDIsMadeOnceAndKept()
        {
            Configuration config = Fresh.Config();
            string made = AFEUtil.getDeviceUUID();
            Assert.NotEqual(string.Empty, made);
            Assert.Equal(made, config.deviceUUID);

            config.deviceUUID = "saved-id";
            Assert.Equal("saved-id", AFEUtil.getDeviceUUID());
        }

        [Fact]
        public void LoginWithAnEmptyFieldDropsPaidServers()
        {
            Configuration config = Fresh.Config();
            Server local = new Server();
            config.configs.AddRange(new[] { Fresh.Paid("US", "US"), local });

            AFEUtil.userLogin("user@example.com", string.Empty);

            Assert.Equal(new[] { local }, config.configs);
        }
    }
}
