/*
 * Runs the built updHelper.exe under Mono in a fresh folder holding a copy of the helper and a
 * Temp/AutoUpdater.mpif zip that each test writes. A valid package is unpacked over the folder,
 * updMsg.txt appears and Temp is removed. For a package with an entry pointing above the folder,
 * the test expects no message file, nothing written outside and the package still in Temp.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace LanleTro.Tests
{
    /// <summary>
    /// Runs the built updHelper.exe under Mono in a temporary program folder, as the updater starts it.
    /// </summary>
    public class UpdHelperTests : IDisposable
    {
        private readonly string _programDir = Path.Combine(Path.GetTempPath(), "updHelper_" + Guid.NewGuid().ToString("N"));

        public UpdHelperTests()
        {
            Directory.CreateDirectory(Path.Combine(_programDir, "Temp"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updHelper.exe"), Path.Combine(_programDir, "updHelper.exe"));
        }

        public void Dispose()
        {
            Directory.Delete(_programDir, true);
        }

        private void WritePackage(string entryName, string content)
        {
            // ZipFile.Open in Create mode writes the package file directly at
            // Temp/AutoUpdater.mpif, so each test builds exactly one package.
            using (ZipArchive archive = ZipFile.Open(Path.Combine(_programDir, "Temp", "AutoUpdater.mpif"), ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry(entryName).Open()))
                writer.Write(content);
        }

        private void RunHelper()
        {
            // The helper starts with no arguments and the program folder as its working directory.
            // The assertion fails if the helper has not exited within 60 seconds.
            ProcessStartInfo startInfo = new ProcessStartInfo("mono", "updHelper.exe")
            {
                WorkingDirectory = _programDir,
                UseShellExecute = false
            };
            using (Process process = Process.Start(startInfo))
                Assert.True(process.WaitForExit(60000));
        }

        [Fact]
        public void ExtractsAutoUpdaterPackageOverProgramFolder()
        {
            WritePackage("Languages/en-US.xml", "<Language />");

            RunHelper();

            Assert.Equal("<Language />", File.ReadAllText(Path.Combine(_programDir, "Languages", "en-US.xml")));
            Assert.True(File.Exists(Path.Combine(_programDir, "updMsg.txt")));
            Assert.False(Directory.Exists(Path.Combine(_programDir, "Temp")));
        }

        [Fact]
        public void RefusesEntryOutsideProgramFolder()
        {
            // The entry ../outside.txt would resolve into the folder's parent, and the second
            // assertion checks that no such file appears there.
            WritePackage("../outside.txt", "x");

            RunHelper();

            Assert.False(File.Exists(Path.Combine(_programDir, "updMsg.txt")));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(_programDir), "outside.txt")));
            Assert.True(File.Exists(Path.Combine(_programDir, "Temp", "AutoUpdater.mpif")));
        }
    }
}
