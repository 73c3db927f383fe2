/*
 * Reports errors and one usage event to Yandex.Metrica, activating the library on first use so no
 * method needs setup beforehand. Each sender wraps its work, activation included, in a catch-all,
 * so a failure inside reporting never reaches the caller.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Yandex.Metrica;

namespace rensaRen
{
    /// <summary>
    /// Мой рантайм-контроль Яндекс.Метрики приложения
    /// </summary>
    public static class AppMetrica
    {
        /// <summary>
        /// Set only after YandexMetrica.Activate returns, so an activation that throws is tried
        /// again on the next report.
        /// </summary>
        private static bool IsActivated { get; set; }

        /// <summary>
        /// Отправка информации об ошибке
        /// </summary>
        /// <param name="exception">Исключение</param>
        /// <param name="callerName">Вызвано из функции</param>
        internal static void SendException(Exception exception, [CallerMemberName] string callerName = null)
        {
            // Cancelled tasks are treated as normal flow and are not reported.
            if (exception is TaskCanceledException) return;
            try
            {
                Activate();

                var assembly = typeof(AppMetrica).Assembly;
                var assemblyName = assembly.GetName().Name;
                var assemblyVer = assembly.GetName().Version.ToString();
                // The compiler fills callerName with the calling member's name unless the caller
                // passes one, as Language.DownLoadLanguageFile does.
                var notify = $"Assembly: {assemblyName}, version: {assemblyVer}, caller: {callerName}, message: {exception.Message}";
                YandexMetrica.ReportError(notify, exception);
            }
            catch
            {
                // ignored
            }
        }

        internal static void SendHttpException(Exception exception, string requestString)
        {
            try
            {
                Activate();
                // The request text goes into the message so the failing request can be identified
                // in the report.
                YandexMetrica.ReportError($"HTTP exception with request: {requestString}", exception);
            }
            catch
            {
                // ignored
            }
        }

        internal static void SendNotSignedStatistic()
        {
            try
            {
                Activate();
                // The doubled braces are escapes in the interpolated string, so the result is {
                // "UserName":{"user":"domain" } } filled with the current user and domain names.
                var json = 
                    $"{{ \"UserName\":" +
                    $"{{\"{Environment.UserName}\":\"{Environment.UserDomainName}\" }}" +
                    $"}}";
                YandexMetrica.ReportEvent("Cracked Version", json);
            }
            catch 
            {
                // ignored
            }
        }

        private static void Activate()
        {
            if (!IsActivated)
            {
                var tempDir = System.IO.Path.GetTempPath();
                // The library's data folder is set before activation, to the same LanleTro temp
                // root that Language uses for its downloads.
                YandexMetricaFolder.SetCurrent(System.IO.Path.Combine(tempDir, "LanleTro"));
                
                YandexMetrica.Activate("YOUR_APPMETRICA_API_KEY");
                IsActivated = true;
            }
        }
    }
}
