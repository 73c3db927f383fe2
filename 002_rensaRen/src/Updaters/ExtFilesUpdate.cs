/*
 * Decides whether the shared extension package needs reinstalling and, if so, downloads and
 * installs it. UpdateExtGeneralFiles compares the version stored under the current user's LanleTro
 * registry key with the server's ExtGeneralFiles component, and checks that the listed .dll files
 * exist locally. It then writes the package into the installation directory and hands it to the
 * installer. The registry value is read before the install and written after it, so it should
 * change only when installation succeeds.
 */
using Microsoft.Win32;
using rensaRen.Helpers;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using rensaRen.Web;
using rensaRen.Web.Dto;
using System.Collections.Generic;

namespace rensaRen.Updaters
{
    /// <summary>
    /// Обновление дополнительных файлов, которые относятся к условным компонентам и общим для некоторых компонентов
    /// </summary>
    public class ExtFilesUpdate
    {
        /// <summary>
        /// Name of the package both requested from the server and written into the installation
        /// directory.
        /// </summary>
        private const string ExtGeneralFilesMpif = "ExtGeneralFiles.mpif";

        /// <summary>
        /// Загрузка и установка файлов общих для компонетов
        /// </summary>
        /// <param name="apiClient">Экземпляр <see cref="ApiClient"/></param>
        /// <returns></returns>
        public async Task<bool> UpdateExtGeneralFiles(ApiClient apiClient)
        {
            var mpifFileName = Path.Combine(UpdaterSettings.InstallationDirectory, ExtGeneralFilesMpif);
            try
            {
                // While a dependent application is running, nothing is checked or downloaded and
                // the method reports no update.
                if (DependencyAppsWorkStatus.IsAnyOpen())
                    return false;

                var currentVersion = GetCurrentVersion();
                var remoteComponents = await apiClient.GetAllComponentsAsync();
                var remoteComponent = remoteComponents.FirstOrDefault(
                    c => c.ComponentType == Web.Dto.Enums.ComponentType.ExtGeneralFiles);

                // Only .dll entries are kept; the query is deferred and runs when the library
                // check enumerates it.
                var remoteEExtFileInfos = (await apiClient.GetExtGeneralFileInfosAsync())
                    .Where(f => f.Extension == ".dll");

                bool doUpdate;
                if (currentVersion == null)
                    doUpdate = true;
                else if (remoteComponent == null)
                    doUpdate = true;
                else if (HasMissedOrNotSignedLibraries(remoteEExtFileInfos))
                    doUpdate = true;
                else
                    doUpdate = remoteComponent.Version > currentVersion;

                if (doUpdate)
                {
                    var stream = await apiClient.DownloadExtGeneralFileAsync(ExtGeneralFilesMpif);

                    if (stream != null)
                    {
                        using (stream)
                        using (var fileStream = new FileStream(mpifFileName, FileMode.Create))
                        {
                            // The copy starts from the beginning of the returned stream, and
                            // FileMode.Create above replaces any earlier file of the same name.
                            stream.Position = 0;
                            await stream.CopyToAsync(fileStream);
                        }
                    }

                    // Only a package downloaded in this run is installed: one left by an earlier run
                    // may be older than the version recorded below.
                    if (stream != null && File.Exists(mpifFileName))
                    {
                        if (await UpdaterHelpers.InstallMpifNoCatch(new[] { mpifFileName }, false, true, null))
                        {
                            SetCurrentVersion(remoteComponent == null ? new Version(1, 0, 0, 0) : remoteComponent.Version);
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception exception)
            {
                // Any package written before the failure is removed before the exception is
                // reported, with 3000 passed as the helper's wait limit.
                if (File.Exists(mpifFileName))
                {
                    FileSystemHelper.DeleteFileAndWait(mpifFileName, 3000);
                }

                UpdaterHelpers.ProcessException(exception, false);
                return false;
            }
        }

        /// <summary>
        /// Returns null when the value is absent or unparsable, since the default empty string
        /// fails Version.TryParse; null forces an install. Opening the key writable creates it on
        /// first run, and registry errors reach the caller's catch.
        /// </summary>
        private static Version GetCurrentVersion()
        {
            var keyMp = Registry.CurrentUser.OpenSubKey("LanleTro", true) ??
                        Registry.CurrentUser.CreateSubKey("LanleTro");
            using (keyMp)
            {
                var verString = keyMp?.GetValue("ExtGeneralVersion", string.Empty).ToString();
                if (verString != null && Version.TryParse(verString, out var version))
                    return version;
                return null;
            }
        }

        /// <summary>
        /// Failures are reported and swallowed, so the caller still returns true; the old value
        /// stays and the next run installs again.
        /// </summary>
        private static void SetCurrentVersion(Version version)
        {
            try
            {
                var keyMp = Registry.CurrentUser.OpenSubKey("LanleTro", true) ??
                            Registry.CurrentUser.CreateSubKey("LanleTro");
                using (keyMp)
                {
                    keyMp?.SetValue("ExtGeneralVersion", version.ToString(), RegistryValueKind.String);
                }
            }
            catch (Exception exception)
            {
                AppMetrica.SendException(exception, nameof(SetCurrentVersion));
            }
        }

        /// <summary>
        /// Returns true if any listed library is missing from the Extensions folder, or if
        /// LanleTroAPI.dll is there but unsigned. Any exception also counts as true, so an error
        /// leads to a reinstall.
        /// </summary>
        private bool HasMissedOrNotSignedLibraries(IEnumerable<RemoteFileInfoDto> remoteFileInfos)
        {
            try
            {
                // Libraries are looked up under CurDir, not the installation directory that
                // receives the package.
                var extDirectory = Path.Combine(UpdaterSettings.CurDir, "Extensions");
                foreach (var remoteFileInfo in remoteFileInfos)
                {
                    var ePath = Path.Combine(extDirectory, remoteFileInfo.FileName);
                    if (!File.Exists(ePath))
                        return true;
                    // Only this exact, case-sensitive file name is checked for a signature.
                    if (remoteFileInfo.FileName == "LanleTroAPI.dll" && !UpdaterHelpers.IsSigned(ePath))
                    {
                        AppMetrica.SendNotSignedStatistic();
                        return true;
                    }
                }
                // An empty file list also ends here, so the library check alone forces no update.
                return false;
            }
            catch
            {
                return true;
            }
        }
    }
}
