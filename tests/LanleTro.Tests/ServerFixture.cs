using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Newtonsoft.Json;
using rensaRen;
using rensaRen.Web;

namespace LanleTro.Tests
{
    /// <summary>
    /// Starts the LanleTroServer stand-in (built beside the tests) under Mono on a free 127.0.0.1 port with a
    /// temporary data folder, and points the ApiClient's base-address setting (HKCU\LanleTro\ApiBaseAddress) at it.
    /// Use it as IClassFixture in a class marked [Collection("GlobalState")]; write the server's data with
    /// <see cref="WriteJson"/> and <see cref="WriteFile"/>. Dispose stops the server and removes what it wrote.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process _process;
        private readonly bool _hadKey;
        private readonly string _previousBaseAddress;

        public ServerFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "LanleTroServer_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);

            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            var port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();
            BaseAddress = $"http://127.0.0.1:{port}/";

            var server = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LanleTroServer.exe");
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{server}\" {port} \"{DataFolder}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            var firstLine = _process.StandardOutput.ReadLineAsync();
            if (!firstLine.Wait(30000) || firstLine.Result == null)
            {
                if (!_process.HasExited)
                    _process.Kill();
                Directory.Delete(DataFolder, true);
                throw new InvalidOperationException("LanleTroServer did not start");
            }

            using (var key = Registry.CurrentUser.OpenSubKey(RegistryUtils.LanleTroKey))
                _hadKey = key != null;
            _previousBaseAddress = RegistryUtils.GetValue(ApiClient.BaseAddressSettingName, null);
            using (var key = Registry.CurrentUser.CreateSubKey(RegistryUtils.LanleTroKey))
                key.SetValue(ApiClient.BaseAddressSettingName, BaseAddress);
        }

        /// <summary>The server's data folder (temporary)</summary>
        public string DataFolder { get; }

        /// <summary>The server's address, e.g. http://127.0.0.1:12345/</summary>
        public string BaseAddress { get; }

        /// <summary>Writes a value as JSON into a file of the data folder (e.g. "components.json")</summary>
        public void WriteJson(string relativePath, object value)
        {
            WriteFile(relativePath, JsonConvert.SerializeObject(value));
        }

        /// <summary>Writes a text file into the data folder (e.g. "extgeneralfiles/a.dll")</summary>
        public void WriteFile(string relativePath, string content)
        {
            var file = Path.Combine(DataFolder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
        }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegistryUtils.LanleTroKey, true))
            {
                if (key != null && _previousBaseAddress != null)
                    key.SetValue(ApiClient.BaseAddressSettingName, _previousBaseAddress);
                else
                    key?.DeleteValue(ApiClient.BaseAddressSettingName, false);
            }

            if (!_hadKey)
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryUtils.LanleTroKey))
                {
                    if (key != null && key.ValueCount == 0 && key.SubKeyCount == 0)
                        Registry.CurrentUser.DeleteSubKey(RegistryUtils.LanleTroKey, false);
                }
            }

            _process.StandardInput.Close();
            if (!_process.WaitForExit(10000))
                _process.Kill();
            _process.Dispose();
            Directory.Delete(DataFolder, true);
        }
    }
}
