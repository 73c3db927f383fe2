/*
 * A view-model for one unit of user data that is backed up: a set of files in one local folder
 * mirrored to a remote folder through an ApiClient. InitData has to run first, because it stores
 * the client that every upload and download uses and sets the local and remote presence flags, the
 * file counts and the last backup date. An upload either builds a temporary XML snapshot from
 * registry values and the user configuration, or sends each listed local file. A download deletes
 * the listed local files, writes the remote ones into the folder and raises OnDownloaded. The
 * exposed commands run the "WithMessage" variants, which add confirmation and result dialogs in
 * ParentWindow under an indeterminate progress indicator.
 */
namespace LanleTroAPI.UserInfo.Backup
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml.Linq;
    using Microsoft.Win32;
    using Mvvm;
    using LanleTroStyle.Controls;
    using LanleTroStyle.Controls.Dialogs;
    using rensaRen;
    using rensaRen.Web;
    using LanleTroAPI.Windows;

    internal class BackupItem : VmBase
    {
        /// <summary>
        /// Local folder of the item; each file path is this folder combined with a name from
        /// _localFileNames, and downloads create it when it is missing.
        /// </summary>
        private readonly string _directory;
        /// <summary>
        /// File names relative to _directory. This class only reads the list; it can be empty, for
        /// example for notes when no notes file exists yet.
        /// </summary>
        private readonly List<string> _localFileNames;
        /// <summary>
        /// Remote folder path segments, passed unchanged to every ApiClient call.
        /// </summary>
        private readonly string[] _pathTree;
        /// <summary>
        /// When true, remote files belong to this item only if their name is in _localFileNames;
        /// when false, every file in the remote folder belongs to it.
        /// </summary>
        private readonly bool _fileNamesKnown;
        private bool _existRemoteData;
        private bool _existLocalData;
        private int _remoteFilesCount;
        private DateTime _lastBackupDate;
        /// <summary>
        /// Null until InitData runs; the upload and download methods call it without a null check.
        /// </summary>
        private ApiClient _client;
        private int _filesCount;

        public BackupItem(string name, string description, BackupItemType itemType, string directory, List<string> localFileNames, string[] pathTree, bool fileNamesKnown)
        {
            Name = name;
            Description = description;
            ItemType = itemType;
            _directory = directory;
            _localFileNames = localFileNames;
            _pathTree = pathTree;
            _fileNamesKnown = fileNamesKnown;
        }

        /// <summary>
        /// Запускается после успешного вывода данных на настройки
        /// </summary>
        public event EventHandler OnDownloaded; 

        /// <summary>
        /// Ссылка на окно, в котором показывается соответствующий элемент
        /// </summary>
        public LanleTroWindow ParentWindow { get; set; }

        public string Name { get; }

        public string Description { get; }

        public BackupItemType ItemType { get; }

        /// <summary>
        /// Number of local files of the item; unlike the other setters it raises notifications even
        /// when the value is unchanged, and it also refreshes OpenLocalDirectoryVisibility, which
        /// is derived from it.
        /// </summary>
        public int FilesCount
        {
            get => _filesCount;
            private set
            {
                _filesCount = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(OpenLocalDirectoryVisibility));
            }
        }

        public int RemoteFilesCount
        {
            get => _remoteFilesCount;

            set
            {
                if (Equals(value, _remoteFilesCount)) return;
                _remoteFilesCount = value;
                OnPropertyChanged();
            }
        }

        public bool ExistLocalData
        {
            get => _existLocalData;

            private set
            {
                if (Equals(value, _existLocalData)) return;
                _existLocalData = value;
                OnPropertyChanged();
            }
        }

        public bool ExistRemoteData
        {
            get => _existRemoteData;

            set
            {
                if (Equals(value, _existRemoteData)) return;
                _existRemoteData = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Visible only while at least one local file is counted.
        /// </summary>
        public Visibility OpenLocalDirectoryVisibility => FilesCount > 0 ? Visibility.Visible : Visibility.Collapsed;

        public DateTime LastBackupDate
        {
            get => _lastBackupDate;

            set
            {
                if (Equals(value, _lastBackupDate)) return;
                _lastBackupDate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read of these properties builds a new command instance.
        /// </summary>
        public ICommand OpenLocalDirectoryCommand => new RelayCommand(OpenLocalDirectory);

        public ICommand UploadWithMessageCommand => new AsyncCommand(UploadWithMessage);

        public ICommand DownloadWithMessageCommand => new AsyncCommand(DownloadWithMessage);

        /// <summary>
        /// Stores the client and fills the state from the local disk and the remote file list; any
        /// failure is shown in ExceptionBox and not rethrown, so the caller continues with whatever
        /// state had already been set.
        /// </summary>
        public async Task InitData(ApiClient client, DateTime serverDate)
        {
            _client = client;
            try
            {
                // An empty or missing folder means no local data, without probing each file.
                if (!string.IsNullOrEmpty(_directory) && Directory.Exists(_directory))
                {
                    ExistLocalData = _localFileNames.Any(f => File.Exists(Path.Combine(_directory, f)));
                }
                else
                {
                    ExistLocalData = false;
                }

                // Counts only the listed names that exist on disk; an empty list gives 0 and hides
                // the open-folder button.
                FilesCount = _localFileNames.Count(f => File.Exists(Path.Combine(_directory, f)));

                var remoteFiles = await client.GetUserFileInfos(_pathTree);
                // The configuration item lives at the root of the user's path tree, next to other
                // folders, so it must be matched by name; items with known names (two of them share
                // one folder) take their own file, the others the first file in their own folder.
                var remoteFileInfo = ItemType == BackupItemType.ConfigurationFile
                    ? remoteFiles.FirstOrDefault(f => f.FileName.Equals("wellaTix.mpcf"))
                    : remoteFiles.FirstOrDefault(f => !_fileNamesKnown || _localFileNames.Contains(f.FileName));
                if (remoteFileInfo != null)
                {
                    ExistRemoteData = true;
                    // Example: with known names {A.xml} and a remote folder holding A.xml and
                    // B.xml the count is 1; with unknown names it would be 2; the configuration
                    // item always counts 1.
                    RemoteFilesCount = ItemType == BackupItemType.ConfigurationFile
                        ? 1
                        : _fileNamesKnown
                            ? remoteFiles.Count(fi => _localFileNames.Any(lf => lf.Equals(fi.FileName)))
                            : remoteFiles.Count;

                    // Локальное время может отличаться от времени на сервере, поэтому нужно определить разницу и прибавить ее
                    var nowLocalDate = DateTime.Now.Date;
                    // Only the date parts are compared. If the local date is one day after the
                    // server date, the remote creation time is moved forward one day; if the
                    // server is two days ahead, it is moved back two days. Time-of-day differences
                    // within the same date are not corrected.
                    if (nowLocalDate >= serverDate.Date)
                    {
                        LastBackupDate = remoteFileInfo.Created + (nowLocalDate - serverDate.Date);
                    }
                    else if (nowLocalDate < serverDate.Date)
                    {
                        LastBackupDate = remoteFileInfo.Created - (serverDate.Date - nowLocalDate);
                    }
                }
                else
                {
                    ExistRemoteData = false;
                }
            }
            catch (Exception exception)
            {
                // Errors are shown to the user and swallowed, so state already set before the
                // failure stays as it is.
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Does the same as UploadWithMessageAsync without dialogs; the configuration item sends a
        /// freshly built temporary file, the others send each listed local file.
        /// </summary>
        public async Task UploadAsync()
        {
            // Declared outside the try so that the finally block can delete the temporary file.
            var configFileForUploading = string.Empty;
            try
            {
                if (ItemType == BackupItemType.ConfigurationFile)
                {
                    configFileForUploading = CreateConfigFileForUploading();
                    // State is updated only when the client reports success.
                    var result = await _client.UploadUserFile(_pathTree, configFileForUploading, true, false);
                    if (result)
                    {
                        LastBackupDate = DateTime.Now;
                        ExistRemoteData = true;
                        // The configuration item is built with one name, so this sets the count to
                        // 1.
                        RemoteFilesCount = _localFileNames.Count;
                    }
                }
                else
                {
                    if (ItemType == BackupItemType.Notes)
                    {
                        // The remote notes folder is emptied first because a download takes its
                        // first file, and a notes file left under an older name could be picked
                        // instead.
                        await _client.ClearUserPath(_pathTree);
                    }

                    // Uploads run one after another; an exception stops the loop, leaves the rest
                    // unsent and skips the state updates below.
                    foreach (var localFileName in _localFileNames)
                    {
                        await _client.UploadUserFile(_pathTree, Path.Combine(_directory, localFileName), true, false);
                    }

                    LastBackupDate = DateTime.Now;
                    ExistRemoteData = true;
                    RemoteFilesCount = _localFileNames.Count;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                // The temporary configuration file is removed after both success and failure.
                if (!string.IsNullOrEmpty(configFileForUploading) && File.Exists(configFileForUploading))
                    File.Delete(configFileForUploading);
            }
        }

        /// <summary>
        /// Does the same as DownloadWithMessageAsync without dialogs: the listed local files are
        /// replaced by the remote ones and the local counts are recomputed.
        /// </summary>
        public async Task DownloadAsync()
        {
            try
            {
                // Создаём, если указанного пути нету
                if (!Directory.Exists(_directory))
                    Directory.CreateDirectory(_directory);
                
                // Сначала надо удалить старые файлы, которые могут быть в папке
                foreach (var localFileName in _localFileNames)
                {
                    var file = Path.Combine(_directory, localFileName);
                    if (!File.Exists(file))
                        continue;
                    // Clearing attributes lets File.Delete remove files marked read-only, which it
                    // would otherwise refuse.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                var remoteFiles = await _client.GetUserFileInfos(_pathTree);
                
                // Notes use only the first remote file; its name can differ from the previous
                // local one, so the new path is written to the user configuration for the notes
                // setting.
                if (ItemType == BackupItemType.Notes)
                {
                    var remoteFile = remoteFiles.FirstOrDefault();
                    if (remoteFile != null)
                    {
                        // Remote names go through GetLocalFilePath so that a name resolving
                        // outside the folder throws instead of being written.
                        var newNotesFile = GetLocalFilePath(remoteFile.FileName);
                        using (var s = await _client.DownloadUserFile(_pathTree, remoteFile.FileName))
                        using (var fileStream = new FileStream(newNotesFile, FileMode.Create))
                        {
                            await s.CopyToAsync(fileStream);
                        }
                        UserConfigFile.SetValue("mpNotes", "path", newNotesFile, true);
                    }
                    FilesCount = remoteFile != null ? 1 : 0;
                }
                else
                {
                    if (_fileNamesKnown)
                    {
                        // Known names are requested by their local names and written back under
                        // the same names.
                        foreach (var localFileName in _localFileNames)
                        {
                            var file = Path.Combine(_directory, localFileName);
                            using (var s = await _client.DownloadUserFile(_pathTree, localFileName))
                            using (var fileStream = new FileStream(file, FileMode.Create))
                            {
                                await s.CopyToAsync(fileStream);
                            }
                        }
                    }
                    else
                    {
                        // With unknown names every remote file is written under its remote name.
                        foreach (var remoteFileInfo in remoteFiles)
                        {
                            var file = GetLocalFilePath(remoteFileInfo.FileName);
                            using (var s = await _client.DownloadUserFile(_pathTree, remoteFileInfo.FileName))
                            using (var fileStream = new FileStream(file, FileMode.Create))
                            {
                                await s.CopyToAsync(fileStream);
                            }
                        }
                    }
                    // Known names count the files present after the download; otherwise the number
                    // of remote files is taken as written.
                    FilesCount = _fileNamesKnown
                        ? _localFileNames.Count(f => File.Exists(Path.Combine(_directory, f)))
                        : remoteFiles.Count;
                }
                // OnDownloaded fires only after a download reaches this point without an
                // exception.
                ExistLocalData = FilesCount > 0;
                OnDownloaded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }

        /// <summary>
        /// Resolves fileName inside _directory and throws if it leaves the folder. Example: with
        /// _directory C:\Data the name ..\x.xml resolves to C:\x.xml, which does not start with
        /// C:\Data\, so it throws. The trailing separator stops a sibling such as C:\DataOther from
        /// passing the prefix test. The returned path is built from the unnormalized _directory.
        /// </summary>
        private string GetLocalFilePath(string fileName)
        {
            var baseDirectory = Path.GetFullPath(_directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                                + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(Path.Combine(baseDirectory, fileName));
            if (!fullPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"File name \"{fileName}\" points outside of the directory \"{_directory}\"");
            return Path.Combine(_directory, fileName);
        }

        /// <summary>
        /// Does nothing unless local data exists and the folder is present; with names, Explorer
        /// opens with the first listed file selected, otherwise the folder itself is started
        /// through the shell.
        /// </summary>
        private void OpenLocalDirectory(object o)
        {
            if (ExistLocalData)
            {
                if (Directory.Exists(_directory))
                {
                    if (_localFileNames.Any())
                    {
                        var args = $"/select, \"{Path.Combine(_directory, _localFileNames[0])}\"";
                        Process.Start("explorer.exe", args);
                    }
                    else
                    {
                        Process.Start(_directory);
                    }
                }
            }
        }

        /// <summary>
        /// Создание конфигурационного файла для выгрузки в облако
        /// </summary>
        private static string CreateConfigFileForUploading()
        {
            var tempFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LanleTro", "Temp");
            // The fixed temp folder under the application data folder is created on first use;
            // each call overwrites the same file name there.
            if (!Directory.Exists(tempFolder)) Directory.CreateDirectory(tempFolder);

            var file = Path.Combine(tempFolder, "wellaTix.mpcf");

            // The root gets a User zone with account values from Regestry, a Config zone with
            // functions and two CUI elements, and, if present, the Settings element of the user
            // configuration.
            var config = new XElement("LanleTro");

            // User Information
            var xmlUser = new XElement(UserConfigFile.ConfigFileZone.User.ToString());
            xmlUser.SetAttributeValue("UserAuthToken", Regestry.GetValue("UserAuthToken"));
            xmlUser.SetAttributeValue("UserInfoHash", Regestry.GetValue("UserInfoHash"));
            xmlUser.SetAttributeValue("email", Regestry.GetValue("email"));
            xmlUser.SetAttributeValue("UserId", Regestry.GetValue<int>("UserId"));
            config.Add(xmlUser);

            // Config
            var xmlConfig = new XElement(UserConfigFile.ConfigFileZone.Config.ToString());

            // Functions from regestry
            var xmlFunctions = new XElement("Functions");
            // A missing key gives null, in which case an empty Functions element is written.
            using (var regFunctionsSubKey = Registry.CurrentUser.OpenSubKey(@"LanleTro\Functions"))
            {
                if (regFunctionsSubKey != null)
                {
                    foreach (var functionName in regFunctionsSubKey.GetSubKeyNames())
                    {
                        using var functionRegKey = regFunctionsSubKey.OpenSubKey(functionName);

                        if (functionRegKey == null) 
                            continue;

                        // One function element is written per pair of function subkey and product
                        // subkey; a function with two product subkeys gives two elements with the
                        // same Name.
                        foreach (var productExternalVersionName in functionRegKey.GetSubKeyNames())
                        {
                            using var productRegKey = functionRegKey.OpenSubKey(productExternalVersionName);
                            if (productRegKey == null) 
                                continue;

                            var xmlFunction = new XElement("function");
                            xmlFunction.SetAttributeValue("Name", functionName);
                            // Missing registry values fall back to the defaults given here.
                            xmlFunction.SetAttributeValue("OnOff", productRegKey.GetValue("OnOff", "true"));
                            xmlFunction.SetAttributeValue("ProductFor", productRegKey.GetValue("ProductFor", string.Empty));
                            xmlFunction.SetAttributeValue("AvailProductExternalVersion", productExternalVersionName);
                            xmlFunction.SetAttributeValue("ActiveKey", productRegKey.GetValue("ActiveKey", string.Empty));
                            xmlFunction.SetAttributeValue("File", productRegKey.GetValue("File", string.Empty));
                            xmlFunction.SetAttributeValue("Remind", productRegKey.GetValue("Remind", "false"));
                            xmlFunction.SetAttributeValue("Version", productRegKey.GetValue("Version", string.Empty));
                            xmlFunction.SetAttributeValue("VideoUrl", productRegKey.GetValue("VideoUrl", string.Empty));
                            xmlFunctions.Add(xmlFunction);
                        }
                    }
                }
            }

            xmlConfig.Add(xmlFunctions);

            // Cui AutoCAD
            var cuiAcad = RegistryData.Adaptation.GetCuiAsXElement("AutoCAD");
            // The two CUI elements are renamed so that they have distinct names in the file.
            cuiAcad.Name = "CUI";
            xmlConfig.Add(cuiAcad);

            // Cui Revit
            var cuiRevit = RegistryData.Adaptation.GetCuiAsXElement("Revit");
            cuiRevit.Name = "CUIRevit";
            xmlConfig.Add(cuiRevit);

            config.Add(xmlConfig);
            
            // Settings
            var set = UserConfigFile.ConfigFileXml.Element("Settings");
            
            // Settings is taken from the in-memory user configuration, so a missing MainSet node
            // is added to that configuration itself, and the attributes below are set on it too.
            if (set != null)
            {
                var mainSuiteSetNode = set.Element("MainSet");
                if (mainSuiteSetNode == null)
                {
                    mainSuiteSetNode = new XElement("MainSet");
                    set.Add(mainSuiteSetNode);
                }

                // Copies the current registry value of each transfer setting name onto MainSet,
                // replacing older attribute values.
                foreach (var name in UserConfigFile.TransferItemsOfSettingsZone)
                    mainSuiteSetNode.SetAttributeValue(name, Regestry.GetValue(name));

                config.Add(set);
            }

            config.Save(file);

            return file;
        }

        /// <summary>
        /// ParentWindow has to be set before this command runs; the upload task is created here and
        /// awaited inside the window's progress wrapper.
        /// </summary>
        private async Task UploadWithMessage()
        {
            await ParentWindow.InvokeWithIndeterminateProgress(UploadWithMessageAsync());
        }

        /// <summary>
        /// When remote data already exists, the user confirms overwriting it and any other answer
        /// returns with nothing changed; the rest matches UploadAsync, with a success message shown
        /// before the state is updated.
        /// </summary>
        private async Task UploadWithMessageAsync()
        {
            var configFileForUploading = string.Empty;
            try
            {
                if (ExistRemoteData)
                {
                    var rewrite = await ParentWindow.ShowMessageAsync(
                        Language.GetItem("LanleTroAPI", "b8"), string.Empty, MessageDialogStyle.AffirmativeAndNegative);
                    if (rewrite != MessageDialogResult.Affirmative)
                        return;
                }

                if (ItemType == BackupItemType.ConfigurationFile)
                {
                    configFileForUploading = CreateConfigFileForUploading();
                    var result = await _client.UploadUserFile(_pathTree, configFileForUploading, true, false);
                    if (result)
                    {
                        // The success message appears only when the client reported success.
                        await ParentWindow.ShowMessageAsync(Language.GetItem("LanleTroAPI", "b4"), string.Empty);
                        LastBackupDate = DateTime.Now;
                        ExistRemoteData = true;
                        RemoteFilesCount = _localFileNames.Count;
                    }
                }
                else
                {
                    if (ItemType == BackupItemType.Notes)
                    {
                        await _client.ClearUserPath(_pathTree);
                    }

                    foreach (var localFileName in _localFileNames)
                    {
                        await _client.UploadUserFile(_pathTree, Path.Combine(_directory, localFileName), true, false);
                    }
                    // Shown once all file uploads have completed without an exception.
                    await ParentWindow.ShowMessageAsync(Language.GetItem("LanleTroAPI", "b4"), string.Empty);
                    LastBackupDate = DateTime.Now;
                    ExistRemoteData = true;
                    RemoteFilesCount = _localFileNames.Count;
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
            finally
            {
                if(!string.IsNullOrEmpty(configFileForUploading) && File.Exists(configFileForUploading)) 
                    File.Delete(configFileForUploading);
            }
        }

        /// <summary>
        /// ParentWindow has to be set before this command runs; the download is awaited inside the
        /// window's progress wrapper.
        /// </summary>
        private async Task DownloadWithMessage()
        {
            await ParentWindow.InvokeWithIndeterminateProgress(DownloadWithMessageAsync());
        }

        /// <summary>
        /// When local data exists, the user confirms replacing it and any other answer returns
        /// before anything is deleted; the rest matches DownloadAsync, with the success message
        /// shown before ExistLocalData is updated.
        /// </summary>
        private async Task DownloadWithMessageAsync()
        {
            try
            {
                if (ExistLocalData)
                {
                    var rewrite = await ParentWindow.ShowMessageAsync(
                        Language.GetItem("LanleTroAPI", "b10"), string.Empty, MessageDialogStyle.AffirmativeAndNegative);
                    if (rewrite != MessageDialogResult.Affirmative)
                        return;
                }

                // Создаём, если указанного пути нету
                if (!Directory.Exists(_directory))
                    Directory.CreateDirectory(_directory);
                
                // Сначала надо удалить старые файлы, которые могут быть в папке
                foreach (var localFileName in _localFileNames)
                {
                    var file = Path.Combine(_directory, localFileName);
                    if (!File.Exists(file))
                        continue;
                    // The read-only attribute is cleared so that the delete below succeeds on such
                    // files.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }

                var remoteFiles = await _client.GetUserFileInfos(_pathTree);
                if (ItemType == BackupItemType.Notes)
                {
                    var remoteFile = remoteFiles.FirstOrDefault();
                    if (remoteFile != null)
                    {
                        // The remote name is checked so that it stays inside the folder before the
                        // file is created.
                        var newNotesFile = GetLocalFilePath(remoteFile.FileName);
                        using (var s = await _client.DownloadUserFile(_pathTree, remoteFile.FileName))
                        using (var fileStream = new FileStream(newNotesFile, FileMode.Create))
                        {
                            await s.CopyToAsync(fileStream);
                        }
                        UserConfigFile.SetValue("mpNotes", "path", newNotesFile, true);
                    }

                    FilesCount = remoteFile != null ? 1 : 0;
                }
                else
                {
                    if (_fileNamesKnown)
                    {
                        foreach (var localFileName in _localFileNames)
                        {
                            var file = Path.Combine(_directory, localFileName);
                            using (var s = await _client.DownloadUserFile(_pathTree, localFileName))
                            using (var fileStream = new FileStream(file, FileMode.Create))
                            {
                                await s.CopyToAsync(fileStream);
                            }
                        }
                    }
                    else
                    {
                        foreach (var remoteFileInfo in remoteFiles)
                        {
                            var file = GetLocalFilePath(remoteFileInfo.FileName);
                            using (var s = await _client.DownloadUserFile(_pathTree, remoteFileInfo.FileName))
                            using (var fileStream = new FileStream(file, FileMode.Create))
                            {
                                await s.CopyToAsync(fileStream);
                            }
                        }
                    }
                    // Known names count the files present on disk; otherwise the remote count is
                    // used.
                    FilesCount = _fileNamesKnown
                        ? _localFileNames.Count(f => File.Exists(Path.Combine(_directory, f)))
                        : remoteFiles.Count;
                }

                await ParentWindow.ShowMessageAsync(Language.GetItem("LanleTroAPI", "b5"), string.Empty);
                // The local flag and the event follow the success message, so bound views refresh
                // only after the dialog closes.
                ExistLocalData = FilesCount > 0;
                OnDownloaded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception exception)
            {
                ExceptionBox.Show(exception);
            }
        }
    }
}
