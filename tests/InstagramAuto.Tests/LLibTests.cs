/*
 * Tests the license client against a local Portal server, and the device-id and hash helpers. Each
 * LicenseTests instance builds an update folder, starts a Portal on it and points the static
 * LICENSE URLs at it, so every test goes through that shared state. DeviceIdTests feeds HWInfo
 * through a file-based registry and a WMI text file named by environment variables.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LicensePortal;
using LLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace InstagramAuto.Tests
{
    // LICENSE against the portal stand-in, started in-process on a free local port.
    public class LicenseTests : IDisposable
    {
        /// <summary>
        /// Holds one subfolder per edition; Dispose deletes it with all its contents.
        /// </summary>
        readonly string updates = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly Portal portal;

        public LicenseTests()
        {
            // GetUpdate(1) should list InstagramAuto.exe and lib/ULib.dll from this folder; the
            // newline after 2.0.1 must not reach the reported version.
            Directory.CreateDirectory(Path.Combine(updates, "1", "lib"));
            File.WriteAllText(Path.Combine(updates, "1", "version.txt"), "2.0.1\n");
            File.WriteAllText(Path.Combine(updates, "1", "InstagramAuto.exe"), "exe");
            File.WriteAllText(Path.Combine(updates, "1", "lib", "ULib.dll"), "dll");
            portal = new Portal(FreePort(), updates);
            // xUnit builds a new instance per test, so this also undoes a test that points
            // PortalUrl elsewhere.
            LICENSE.PortalUrl = portal.Address;
            LICENSE.BaseUrl = portal.Address + "update_manager/uploads/";
        }

        public void Dispose()
        {
            portal.Dispose();
            Directory.Delete(updates, true);
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port, which is released again before it is returned.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void LicenceAndTrialAreRefusedWithTheServersMessage()
        {
            Assert.False(LICENSE.CheckLicenseKey("KEY-1", "device", out var message));
            Assert.Equal(Portal.Refusals["/license/api/check_license"], message);
            Assert.False(LICENSE.ResetLicenseKey("KEY-1", "device", out message));
            Assert.Equal(Portal.Refusals["/license/api/reset_license"], message);

            // CheckTrial also returns the server's JSON: error 1 and the same message as the out
            // value.
            var trial = LICENSE.CheckTrial("device", 1, out message);
            Assert.Equal(1, (int)trial["error"]);
            Assert.Equal(Portal.Refusals["/analytics/api/check_trial"], message);
            Assert.Equal(message, (string)trial["message"]);
        }

        [Fact]
        public void UpdateListsTheEditionsFilesWhichDownloadFromBaseUrl()
        {
            var update = LICENSE.GetUpdate(1);

            Assert.Equal("2.0.1", (string)update["version"]);
            var files = (JArray)update["files"];
            // dest_folder is the path inside the edition folder, with / separators.
            Assert.Equal(new[] { "InstagramAuto.exe", "lib/ULib.dll" }, files.Select(f => (string)f["dest_folder"]));
            using (var client = new WebClient())
                Assert.Equal("dll", client.DownloadString(LICENSE.BaseUrl + (string)files[1]["file_name"]));
        }

        [Fact]
        public void ConfigGivesABannerItServesAndAUrl()
        {
            var config = LICENSE.GetConfig("device", 1);

            Assert.Equal(0, (int)config["error"]);
            Assert.Equal(portal.Address, (string)config["url"]);
            using (var client = new WebClient())
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, client.DownloadData((string)config["banner"]).Take(4));
        }

        [Fact]
        public void UnreachablePortalGivesNullAndUnknownError()
        {
            // A port just released by FreePort has no listener.
            LICENSE.PortalUrl = $"http://127.0.0.1:{FreePort()}/";

            // Failure gives null or false with a fixed message rather than an exception.
            Assert.Null(LICENSE.GetUpdate(1));
            Assert.False(LICENSE.CheckLicenseKey("KEY-1", "device", out var message));
            Assert.Equal("不明なエラー", message);
        }
    }

    // HWInfo reads the product id from Mono's file registry and the MAC from the WMI stand-in.
    public class DeviceIdTests
    {
        const string ProductId = "00330-80000-00000-AA123";
        static readonly string Root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Runs once before the first test, so MONO_REGISTRY_PATH is set before HWInfo touches the
        /// registry.
        /// </summary>
        static DeviceIdTests()
        {
            // Mono reads MONO_REGISTRY_PATH on the first registry access and keeps key names in
            // lower case: <path>/LocalMachine/<key path>/values.xml.
            var key = Path.Combine(Root, "LocalMachine", "software", "microsoft", "windows nt", "currentversion");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                $"<values><value name=\"ProductId\" type=\"string\">{ProductId}</value></values>");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Root);
        }

        static void WriteWmi(string mac)
        {
            var path = Path.Combine(Root, "wmi.txt");
            // The first adapter has IPEnabled False and must be skipped, so only the MAC passed in
            // counts.
            File.WriteAllText(path, string.Join("\n",
                "Win32_NetworkAdapterConfiguration MACAddress 00:11:22:33:44:55",
                "Win32_NetworkAdapterConfiguration IPEnabled False",
                "",
                "Win32_NetworkAdapterConfiguration MACAddress " + mac,
                "Win32_NetworkAdapterConfiguration IPEnabled True"));
            Environment.SetEnvironmentVariable("WMI_STANDIN", path);
        }

        [Fact]
        public void DeviceIdIsMd5OfProductIdAndFirstIpEnabledMac()
        {
            WriteWmi("0a:1b:2c:3d:4e:5f");
            var id = HWInfo.GetDeviceId();
            // The MAC is given in lower case but hashed in upper case, appended to the product id.
            Assert.Equal(Cryptography.MD5Hash(ProductId + "0A:1B:2C:3D:4E:5F"), id);

            WriteWmi("0a:1b:2c:3d:4e:60");
            // A new MAC gives a new id, so the id is not cached between calls.
            Assert.NotEqual(id, HWInfo.GetDeviceId());
            Assert.Equal(Cryptography.MD5Hash(ProductId + "0A:1B:2C:3D:4E:60"), HWInfo.GetDeviceId());
        }

        [Fact]
        public void HashesAreHexOfSha256AndMd5()
        {
            // SHA-256 is upper-case hex and MD5 lower-case hex; empty input yields an empty
            // string, not a digest.
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD", Cryptography.Sha256Hash("abc"));
            Assert.Equal(64, Cryptography.Sha256Hash("ライセンス").Length);
            Assert.Equal("", Cryptography.Sha256Hash(""));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Cryptography.MD5Hash("abc"));
        }
    }
}
