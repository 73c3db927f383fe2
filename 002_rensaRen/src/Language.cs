/*
 * Manages interface translations stored as XML files in a Languages folder next to the program.
 * Initialize creates that folder and calls DownloadLanguages, which refreshes it from a server
 * list by comparing each entry's Name and Version attributes with the local files. It then picks a
 * language from the registry or the installed UI culture, falling back to ru-RU. The chosen file
 * is loaded into CurrentLanguageDocument, which GetItem and the function lookups read, and its
 * path is handed to WPF XmlDataProvider resources. Initialize must run before any lookup, because
 * those read CurrentLanguageDocument directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Xml.Linq;
using Microsoft.VisualBasic.FileIO;
using rensaRen.Web;
using rensaRen.Xaml;

namespace rensaRen
{
    /// <summary>
    /// Вспомогательный класс для перевода элементов интерфейса
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Culture-style name such as en-US; GetCurrentLangUri also uses it as the file name.
        /// </summary>
        public static string CurrentLanguageName;
        public static XDocument CurrentLanguageDocument;

        public static readonly string[] RusWebLanguages = { "ru-RU", "be-BY", "kk-KZ", "ky-KZ", "tt-RU", "uk-UA", "Cy-uz-UZ", "Lt-uz-UZ" };
        private static string LangDir => Path.Combine(UpdaterSettings.CurDir, "Languages");

        /// <summary>
        /// Инициализация. Загружаем последние файлы перевода. Определяем текущий язык
        /// </summary>
        /// <returns>True - если загружены языковые файлы. Иначе - False. И показывает сообщение.</returns>
        public static bool Initialize()
        {
            if (!Directory.Exists(LangDir)) Directory.CreateDirectory(LangDir);
            // DownloadLanguages runs first, so hasAnyFiles is set before the || reads it. Startup
            // goes on if anything was downloaded or any valid local file already existed, which
            // lets an offline start work with older files.
            if (DownloadLanguages(out var hasAnyFiles) || hasAnyFiles)
            {
                // задаем текущий язык
                SetCurrentLanguage(GetLangNameFromConfigFile());
                return true;
            }

            // Reached only when nothing was downloaded and no readable local file exists.
            ShowLocalizationProblemMessage();
            return false;
        }

        private static void ShowLocalizationProblemMessage()
        {
            var w = new LocalizationProblemMessage();
            w.ShowDialog();
        }
        
        public static bool DownloadLanguages(out bool hasAnyLocalFiles)
        {
            // Becomes true if any local file has parsable Name and Version attributes, or if a
            // download succeeds.
            hasAnyLocalFiles = false;
            // Создаём временную папку
            string tempDir = Path.Combine(Path.GetTempPath(), "LanleTro", "Languages");
            if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);

            try
            {
                // Список файлов локальных языков
                var localLang = new List<LocalLang>();
                // Only top-level *.xml files are scanned. Unreadable or malformed files, and files
                // without a valid Version, are skipped instead of failing the scan.
                foreach (var localFile in Directory.GetFiles(Path.Combine(UpdaterSettings.CurDir, "Languages"), "*.xml", System.IO.SearchOption.TopDirectoryOnly))
                {
                    XElement element;
                    try
                    {
                        using (var f = new FileStream(localFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                            element = XElement.Load(f);
                    }
                    catch
                    {
                        continue;
                    }
                    var nameAttr = element.Attribute("Name");
                    var verAttr = element.Attribute("Version");
                    if (nameAttr == null || verAttr == null || !Version.TryParse(verAttr.Value, out var version)) continue;
                    localLang.Add(new LocalLang
                    {
                        Name = nameAttr.Value,
                        File = localFile,
                        Version = version
                    });
                    hasAnyLocalFiles = true;
                }

                var langListFile = GetLanguagesListFile();
                // The method returns false here and also through the catch when the list cannot be
                // fetched; in both cases hasAnyLocalFiles keeps what the scan found.
                if (langListFile == null) return false;
                // Becomes true if at least one file downloads; a failed file does not stop the
                // loop.
                var download = false;
                // Для каждого элемента языка в файле с ссылки
                foreach (var lang in langListFile.Elements("lang"))
                {
                    var nameAttr = lang.Attribute("Name");
                    var verAttr = lang.Attribute("Version");
                    // Если атрибуты есть
                    if (nameAttr != null && verAttr != null)
                    {
                        // Если атрибут языка есть уже в локальном списке
                        var l = localLang.FirstOrDefault(x => x.Name.Equals(nameAttr.Value));
                        // Names are matched with case-sensitive Equals, and the first local match
                        // wins. A server version of 1.2 against a local 1.2 or 1.3 is skipped,
                        // while 1.3 against a local 1.2 is downloaded. A server version that
                        // Version.Parse rejects throws, and the outer catch then ends the whole
                        // loop.
                        if (l != null)
                        {
                            // Если версия с сайта не больше версии локального файла - перейти к следующему
                            if (Version.Parse(verAttr.Value) <= l.Version) continue;
                            if (DownLoadLanguageFile(l.Name, tempDir))
                                download = true;
                        }
                        else
                        {
                            if (DownLoadLanguageFile(nameAttr.Value, tempDir))
                                download = true;
                        }
                    }
                }
                if (download) hasAnyLocalFiles = true;
                return download;
            }
            catch
            {
                // ignore
                return false;
            }
        }

        private static XElement GetLanguagesListFile()
        {
            var url = "https://updates.example/Downloads/Langs.xml";
            string html;
            using (var wClient = WebUtils.GetWebClient())
            {
                // Network errors and XElement.Parse errors propagate to DownloadLanguages, whose
                // catch turns them into false.
                html = wClient.DownloadString(url);
            }
            if (!string.IsNullOrEmpty(html)) return XElement.Parse(html);
            return null;
        }

        private static bool DownLoadLanguageFile(string langName, string temporaryDirectory)
        {
            try
            {
                using (var wClient = WebUtils.GetWebClient())
                {
                    // The file downloads into the temp folder first and is copied over the local
                    // file only when the result is non-empty, so a failed download leaves the
                    // existing translation in place.
                    string tempFile = Path.Combine(temporaryDirectory, langName + ".xml");
                    var localFile = Path.Combine(LangDir, langName + ".xml");
                    // langName comes from the server list; a name containing path parts that
                    // resolve outside either folder is refused.
                    if (!IsInsideDirectory(temporaryDirectory, tempFile) || !IsInsideDirectory(LangDir, localFile))
                    {
                        return false;
                    }
                    // EscapeDataString keeps the name a single URL path segment.
                    wClient.DownloadFile($"https://updates.example/Downloads/Languages/{Uri.EscapeDataString(langName)}.xml", tempFile);
                    if (!File.Exists(tempFile) || new FileInfo(tempFile).Length <= 0)
                    {
                        return false;
                    }

                    // Overwriting is allowed so an updated version replaces the older local file.
                    FileSystem.CopyFile(tempFile, localFile, true);
                    FileSystem.DeleteFile(tempFile);
                    return true;
                }
            }
            catch (Exception exception)
            {
                // The error is reported with an explicit caller name and turned into false, so the
                // other languages still download.
                AppMetrica.SendException(exception, "DownLoadLanguageFile");
                return false;
            }
        }

        private static bool IsInsideDirectory(string directory, string path)
        {
            // The trailing separator stops C:\Lang from matching C:\Languages2\x; case is ignored,
            // as in Windows paths.
            var baseDir = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetLangNameFromConfigFile()
        {
            // Получаем из реестра
            string currentLanguage = RegistryUtils.GetValue("CurrentLanguage", string.Empty);
            if (!string.IsNullOrEmpty(currentLanguage))
            {
                var languageFile = Path.Combine(UpdaterSettings.CurDir, "Languages", currentLanguage + ".xml");
                // A saved language whose file no longer exists falls back to ru-RU.
                return File.Exists(languageFile) ? currentLanguage : "ru-RU";
            }
            // Если в реестре не найден язык - из текущей культуры
            var currentCulture = CultureInfo.InstalledUICulture.Name;
            // InstalledUICulture is the language of the OS installation, for example en-US; it is
            // used only when a matching file exists.
            var cultureFile = Path.Combine(UpdaterSettings.CurDir, "Languages", currentCulture + ".xml");
            return File.Exists(cultureFile) ? currentCulture : "ru-RU";
        }

        /// <summary>
        /// Установка текущего языка
        /// </summary>
        /// <param name="name">name="en-US"</param>
        public static void SetCurrentLanguage(string name)
        {
            string file = Path.Combine(LangDir, name + ".xml");
            // A missing file falls back to ru-RU.xml, which must exist, or opening it throws.
            if (File.Exists(file))
            {
                CurrentLanguageName = name;
                // FileShare.ReadWrite lets the file open even while another handle has it open for
                // writing.
                using (var f = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    CurrentLanguageDocument = XDocument.Load(f);
            }
            else
            {
                file = Path.Combine(LangDir, "ru-RU.xml");
                CurrentLanguageName = "ru-RU";

                using (var f = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    CurrentLanguageDocument = XDocument.Load(f);
            }
        }

        /// <summary>
        /// Получить элемент перевода
        /// </summary>
        /// <param name="name">Имя, в котором находится перевод</param>
        /// <param name="id">Идентификатор элемента</param>
        public static string GetItem(string name, string id)
        {
            var element = CurrentLanguageDocument.Element("LanleTro")?.Element(name);
            // A missing section gives an empty string, but a missing id inside an existing section
            // gives null.
            if (element == null) return string.Empty;
            return element.Element(id)?.Value.ReplaceSymbols();
        }

        /// <summary>
        /// Получение локального названия команды
        /// </summary>
        public static string GetFunctionLocalName(string funcName, string defaultLName)
        {
            var element = CurrentLanguageDocument.Element("LanleTro")?.Element(funcName);
            // Falls back to the caller's default when the element or its LocalName attribute is
            // missing.
            return element?.Attribute("LocalName")?.Value.ReplaceSymbols() ?? defaultLName;
        }

        /// <summary>
        /// Получение краткого описания команды
        /// </summary>
        public static string GetFunctionShortDescrition(string funcName, string defDescription)
        {
            var element = CurrentLanguageDocument.Element("LanleTro")?.Element(funcName);
            return element?.Attribute("Description")?.Value.ReplaceSymbols() ?? defDescription;
        }

        private static string ReplaceSymbols(this string item)
        {
            // Converts the literal sequences \n, &qout; and &#x0a; that are still present in the
            // loaded text into a line break, a quote and a line break.
            return item.Replace(@"\n", Environment.NewLine).Replace("&qout;", "\"").Replace("&#x0a;", Environment.NewLine);
        }

        public static void SetLanguageProviderForWindow(Window window)
        {
            // TryFindResource searches the window and then the application resources; when the key
            // is not found, no source is set.
            var provider = (XmlDataProvider)window.TryFindResource("Lang");
            if (provider != null)
            {
                provider.Source = GetCurrentLangUri();
            }
        }
        public static void SetLanguageProviderForWindow(ResourceDictionary dictionary)
        {
            // The ResourceDictionary indexer gives null for a missing key, and that case is
            // skipped.
            var provider = (XmlDataProvider)dictionary["Lang"];
            if (provider != null)
            {
                provider.Source = GetCurrentLangUri();
            }
        }
        public static Uri GetCurrentLangUri()
        {
            // When CurDir is absolute this is a file URI such as C:\App\Languages\en-US.xml.
            return new Uri(Path.Combine(UpdaterSettings.CurDir, "Languages", $"{CurrentLanguageName}.xml"), UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// One readable local translation file found by the scan in DownloadLanguages.
        /// </summary>
        private class LocalLang
        {
            public string Name { get; set; }
            public Version Version { get; set; }
            public string File { get; set; }
        }
    }
}
