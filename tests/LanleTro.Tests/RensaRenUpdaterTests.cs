/*
 * Runs rensaRen's update steps against a local LanleTroServer process, whose data files each test
 * writes through ServerFixture. The constructor makes a temporary program folder the
 * UpdaterSettings.CurDir, installs a small in-memory language document with the AutoUpdater
 * strings that UpdateMessage looks up, and clears the ExtGeneralVersion registry value. Dispose
 * puts all three back and deletes the folders the tests created. Private members of ModuleUpdate
 * are reached through reflection, and .mpif packages are built as zip archives in memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.Win32;
using rensaRen;
using rensaRen.Updaters;
using rensaRen.Web;
using rensaRen.Web.Dto;
using rensaRen.Web.Dto.Enums;
using Xunit;

namespace LanleTro.Tests
{
    /// <summary>
    /// rensaRen's update jobs in a temporary program folder (UpdaterSettings.CurDir), against the LanleTroServer stand-in.
    /// </summary>
    [Collection("GlobalState")]
    public class RensaRenUpdaterTests : IClassFixture<ServerFixture>, IDisposable
    {
        private readonly ServerFixture _server;
        private readonly string _previousCurDir = UpdaterSettings.CurDir;
        /// <summary>
        /// Language's document is static, so it is saved here for Dispose to put back.
        /// </summary>
        private readonly XDocument _previousLanguage = Language.CurrentLanguageDocument;
        /// <summary>
        /// The registry value as it was before the test, or null when it was absent; Dispose sets
        /// it back or deletes it.
        /// </summary>
        private readonly object _previousExtGeneralVersion;
        private readonly string _curDir = Path.Combine(Path.GetTempPath(), "rensaRen_" + Guid.NewGuid().ToString("N"));

        public RensaRenUpdaterTests(ServerFixture server)
        {
            _server = server;
            Directory.CreateDirectory(Path.Combine(_curDir, "Functions"));
            UpdaterSettings.CurDir = _curDir;
            // The expected text in the message test is built from these values; for example, msg9
            // gives the "Available:" heading.
            Language.CurrentLanguageDocument = XDocument.Parse(
                "<LanleTro><AutoUpdater><msg9>Available:</msg9><msg13>Installed:</msg13><msg15>Function updates:</msg15>" +
                "<version>version</version><product>Product</product><function>Function</function>" +
                "<functionVersion>Function version</functionVersion></AutoUpdater></LanleTro>");

            using (var key = Registry.CurrentUser.CreateSubKey("LanleTro"))
            {
                _previousExtGeneralVersion = key.GetValue("ExtGeneralVersion");
                // With the value removed, the version read after the install test can only have
                // been written by the update.
                key.DeleteValue("ExtGeneralVersion", false);
            }
        }

        public void Dispose()
        {
            UpdaterSettings.CurDir = _previousCurDir;
            Language.CurrentLanguageDocument = _previousLanguage;
            Directory.Delete(_curDir, true);
            var installationDirectory = UpdaterSettings.InstallationDirectory;
            // The installation directory is deleted, and its parent is deleted only when that
            // leaves the parent empty.
            Directory.Delete(installationDirectory, true);
            if (!Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(installationDirectory)).Any())
                Directory.Delete(Path.GetDirectoryName(installationDirectory));

            using (var key = Registry.CurrentUser.CreateSubKey("LanleTro"))
            {
                if (_previousExtGeneralVersion != null)
                    key.SetValue("ExtGeneralVersion", _previousExtGeneralVersion);
                else
                    key.DeleteValue("ExtGeneralVersion", false);
            }
        }

        private static byte[] CreatePackage(string entryName, string content)
        {
            using (var memoryStream = new MemoryStream())
            {
                // The archive must be disposed before ToArray, because ZipArchive writes its
                // central directory on disposal; reading the stream earlier would give an
                // incomplete zip.
                using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create))
                using (var writer = new StreamWriter(archive.CreateEntry(entryName).Open()))
                    writer.Write(content);
                return memoryStream.ToArray();
            }
        }

        private static object GetPrivateField(object instance, string name)
        {
            // Reads a non-public instance field by name. With a wrong name, GetField returns null
            // and the GetValue call throws NullReferenceException.
            return instance.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance);
        }

        [Fact]
        public async Task ExtFilesUpdateInstallsPackageAndRecordsVersion()
        {
            // The server reports component type 10 with version 7.2.5.0. After the package from
            // extgeneralfiles is unpacked under CurDir, that exact version string is expected in
            // HKCU\LanleTro\ExtGeneralVersion.
            _server.WriteFile("components.json", "[{\"ComponentType\":10,\"Version\":\"7.2.5.0\"}]");
            Directory.CreateDirectory(Path.Combine(_server.DataFolder, "extgeneralfiles"));
            File.WriteAllBytes(Path.Combine(_server.DataFolder, "extgeneralfiles", "ExtGeneralFiles.mpif"),
                CreatePackage("Extensions/LanleTroAPI.dll", "api"));

            bool installed;
            using (var apiClient = ApiClient.CreateClient())
                installed = await new ExtFilesUpdate().UpdateExtGeneralFiles(apiClient);

            Assert.True(installed);
            Assert.Equal("api", File.ReadAllText(Path.Combine(_curDir, "Extensions", "LanleTroAPI.dll")));
            using (var key = Registry.CurrentUser.OpenSubKey("LanleTro"))
                Assert.Equal("7.2.5.0", key.GetValue("ExtGeneralVersion"));
        }

        [Fact]
        public async Task ModuleUpdateCheckFindsNewerAutoUpdaterOnly()
        {
            // CheckUpdates is private, so it is invoked by reflection with the component list as
            // its single argument. Its results are read back from the private _appUpdatesList.
            var checkUpdates = typeof(ModuleUpdate).GetMethod("CheckUpdates", BindingFlags.NonPublic | BindingFlags.Instance);
            var running = typeof(ModuleUpdate).Assembly.GetName().Version;

            _server.WriteFile("components.json", "[{\"ComponentType\":0,\"Version\":\"99.0.0.0\"}]");
            var newer = new ModuleUpdate();
            using (var apiClient = ApiClient.CreateClient())
                checkUpdates.Invoke(newer, new object[] { await apiClient.GetAllComponentsAsync() });

            var item = ((IList)GetPrivateField(newer, "_appUpdatesList")).Cast<object>().Single();
            Assert.Equal("https://lanletro.example/Downloads/AutoUpdater/AutoUpdater_99.0.0.0.mpif", item.GetType().GetProperty("Url").GetValue(item));

            var same = new ModuleUpdate();
            // A list holding exactly the running version must yield no entry, so an equal version
            // is not taken as an update.
            checkUpdates.Invoke(same, new object[] { new List<ComponentDto> { new ComponentDto { ComponentType = ComponentType.AutoUpdater, Version = running } } });
            Assert.Empty((IList)GetPrivateField(same, "_appUpdatesList"));
        }

        [Fact]
        public async Task InstallMpifExtractsPackageOverCurDirAndFailsOnBrokenOne()
        {
            // Both packages sit inside CurDir. On success, InstallMpifNoCatch extracts the package
            // over CurDir and deletes the .mpif file. A file that is not a zip makes it return
            // false, and that file stays on disk.
            var package = Path.Combine(_curDir, "Function.mpif");
            File.WriteAllBytes(package, CreatePackage("Functions/Renga/mpFunc/mpFunc.dll", "dll"));
            var broken = Path.Combine(_curDir, "Broken.mpif");
            File.WriteAllText(broken, "not a zip");

            Assert.True(await UpdaterHelpers.InstallMpifNoCatch(new[] { package }, true));
            Assert.Equal("dll", File.ReadAllText(Path.Combine(_curDir, "Functions", "Renga", "mpFunc", "mpFunc.dll")));
            Assert.False(File.Exists(package));

            Assert.False(await UpdaterHelpers.InstallMpifNoCatch(new[] { broken }, true));
            Assert.True(File.Exists(broken));
        }

        [Fact]
        public void UpdateMessageListsComponentsAndFunctionsWithProductVersionsIfAny()
        {
            // Lines are grouped by kind, with each heading given once and each item indented by
            // four spaces. The two mpFunc updates for AutoCAD merge into one line reading AutoCAD
            // (2019, 2020). An empty product version drops the parentheses, and the whole message
            // ends with a line break.
            var updateMessage = new UpdateMessage();
            updateMessage.AddMessageAboutAvailableComponent("Configurator", "2.0.0.0");
            updateMessage.AddMessageAboutInstalledComponent("AutoCAD files", "3.0.0.0");
            updateMessage.AddMessageAboutAvailableFunctionUpdate("mpFunc", "Func", "1.1.0.0", "AutoCAD", "2019");
            updateMessage.AddMessageAboutAvailableFunctionUpdate("mpFunc", "Func", "1.1.0.0", "AutoCAD", "2020");
            updateMessage.AddMessageAboutAvailableFunctionUpdate("mpRengaFunc", "Renga func", "2.0.0.0", "Renga", string.Empty);

            Assert.Equal(
                string.Join(Environment.NewLine,
                    "Available:",
                    "    Configurator version: 2.0.0.0",
                    "Installed:",
                    "    AutoCAD files version: 3.0.0.0",
                    "Function updates:",
                    "    Product: AutoCAD (2019, 2020): Function: Func. Function version: 1.1.0.0",
                    "    Product: Renga: Function: Renga func. Function version: 2.0.0.0") + Environment.NewLine,
                updateMessage.GetResultMessage());
        }
    }
}
