/*
 * Builds the fixed list of eight backup items for one user. Each item pairs a folder under
 * Constants.UserDataDirectory with a remote path tree whose first segment is the given email.
 * Items with fixed file names pass true as the last constructor argument. The others take names
 * found on disk at call time, so files added later are seen only by a new call. Display names and
 * descriptions are looked up from language keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using rensaRen;

namespace LanleTroAPI.UserInfo.Backup
{
    internal class BackupItemsFactory
    {
        public static ICollection<BackupItem> GetBackupItems(string email)
        {
            var workingDirectory = Constants.UserDataDirectory;
            var list = new List<BackupItem>();

            #region Item 1 - LanleTro config

            // The remote tree here is only the email, so InitData picks this file by name out of
            // the user's root folder.
            var backupItem = new BackupItem(
                GetLangItem("bi1"),
                GetLangItem("bid1"),
                BackupItemType.ConfigurationFile,
                workingDirectory,
                new List<string>{"wellaTix.mpcf"},
                new[] { email },
                true);
            list.Add(backupItem);

            #endregion

            #region Item 2 - ExteriorPlanDimensions

            // This item and the next share one local folder and one remote folder; their fixed
            // file names keep each one matched to its own file.
            backupItem = new BackupItem(
                GetLangItem("bi2"),
                GetLangItem("bid2"),
                BackupItemType.ExteriorPlanDimensions,
                Path.Combine(workingDirectory, "DimConfigurations"),
                new List<string> { "ExteriorPlanDimensions.xml" },
                new[] { email, "DimConfigurations" }, 
                true);
            list.Add(backupItem);
            #endregion

            #region Item 3 - Dimensions by line

            backupItem = new BackupItem(
                GetLangItem("bi3"),
                GetLangItem("bid3"),
                BackupItemType.DimensionsByLine,
                Path.Combine(workingDirectory, "DimConfigurations"),
                new List<string> { "PlanDimensionsSettings.xml" },
                new[] { email, "DimConfigurations" },
                true);
            list.Add(backupItem);
            #endregion

            #region Item 4 - Wall reinforcement

            // Only top-level .xml files are taken whose lowercase name contains either substring;
            // MyReinforcementDefaultData.xml is picked and Other.xml is not. A missing folder
            // gives an empty list.
            var dir = Path.Combine(workingDirectory, "WallsReinforcement");
            var names = new List<string>();
            if (Directory.Exists(dir))
            {
                foreach (var filePath in Directory.GetFiles(dir, "*.xml", SearchOption.TopDirectoryOnly))
                {
                    var fileInfo = new FileInfo(filePath);
                    if (fileInfo.Name.ToLower().Contains("reinforcementdefaultdata") ||
                        fileInfo.Name.ToLower().Contains("rebarshapemap"))
                        names.Add(fileInfo.Name);
                }
            }

            backupItem = new BackupItem(
                GetLangItem("bi4"),
                GetLangItem("bid4"),
                BackupItemType.WallsReinforcement,
                dir,
                names,
                new[] { email, "WallReinforcement" },
                false);
            list.Add(backupItem);
            #endregion

            #region Item 5 - Columns reinforcement
            // Uses the same selection rule as the wall reinforcement item, applied to the columns
            // folder.
            dir = Path.Combine(workingDirectory, "ColumnsReinforcement");
            names = new List<string>();
            if (Directory.Exists(dir))
            {
                foreach (var filePath in Directory.GetFiles(dir, "*.xml", SearchOption.TopDirectoryOnly))
                {
                    var fileInfo = new FileInfo(filePath);
                    if (fileInfo.Name.ToLower().Contains("reinforcementdefaultdata") ||
                        fileInfo.Name.ToLower().Contains("rebarshapemap"))
                        names.Add(fileInfo.Name);
                }
            }

            backupItem = new BackupItem(
                GetLangItem("bi5"),
                GetLangItem("bid5"),
                BackupItemType.ColumnsReinforcement,
                dir,
                names,
                new[] { email, "ColumnsReinforcement" },
                false);
            list.Add(backupItem);
            #endregion

            #region Item 6 - Standards

            backupItem = new BackupItem(
                GetLangItem("bi6"),
                GetLangItem("bid6"),
                BackupItemType.Standards,
                workingDirectory,
                new List<string> { "Standards.xml" },
                new[] { email, "Standards" },
                true);
            list.Add(backupItem);
            #endregion

            #region Item 7 - Notes
            // The folder and name come from the stored notes path; when that file is missing, the
            // working folder and an empty list are used, so an upload then only clears the remote
            // notes folder.
            dir = workingDirectory;
            names = new List<string>();
            var notesFile = UserConfigFile.GetValue("mpNotes", "path");
            if (File.Exists(notesFile))
            {
                var fileInfo = new FileInfo(notesFile);
                dir = fileInfo.DirectoryName;
                names.Add(fileInfo.Name);
            }

            backupItem = new BackupItem(
                GetLangItem("bi7"),
                GetLangItem("bid7"),
                BackupItemType.Notes,
                dir,
                names,
                new[] { email, "Notes" },
                false);
            #endregion
            list.Add(backupItem);

            #region Item 8 - ESKD styles

            // Picks top-level .xml files whose name contains "style" in any letter case.
            dir = Path.Combine(workingDirectory, "Styles");
            names = new List<string>();
            if (Directory.Exists(dir))
            {
                foreach (var filePath in Directory.GetFiles(dir, "*.xml", SearchOption.TopDirectoryOnly))
                {
                    var fileInfo = new FileInfo(filePath);
                    if (fileInfo.Name.ToLower().Contains("style"))
                        names.Add(fileInfo.Name);
                }
            }

            backupItem = new BackupItem(
                GetLangItem("bi8"),
                GetLangItem("bid8"),
                BackupItemType.Eskd,
                dir,
                names,
                new[] { email, "ESKD" },
                false);
            #endregion
            list.Add(backupItem);

            return list;
        }

        /// <summary>
        /// Looks up a display string for the key in the LanleTroAPI language section.
        /// </summary>
        private static string GetLangItem(string key) => Language.GetItem("LanleTroAPI", key);
    }
}
