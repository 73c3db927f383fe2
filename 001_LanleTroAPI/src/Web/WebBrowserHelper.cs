namespace LanleTroAPI.Web
{
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;

    /// <summary>Настройка встроенного браузера (WinForms WebBrowser)</summary>
    public static class WebBrowserHelper
    {
        /// <summary>
        /// Режим эмуляции Internet Explorer 11 для текущего процесса. Без него WebBrowser работает как IE7
        /// и современные страницы авторизации не открываются
        /// </summary>
        public static void FixBrowserVersion()
        {
            var appName = Path.GetFileName(Process.GetCurrentProcess().MainModule?.FileName);
            if (string.IsNullOrEmpty(appName))
                return;

            using (var key = Registry.CurrentUser.CreateSubKey(
                @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
            {
                key?.SetValue(appName, 11001, RegistryValueKind.DWord);
            }
        }
    }
}
