/*
 * Collects exception texts and variable values into one shared in-memory log, shows a dialog for
 * errors whose message contains HTML, and mails the log using SMTP settings fetched from the API.
 * AddExceptionToLog and AddVariableToLog append to the shared StringBuilder. SendLog clears it
 * only after a successful send, or when nothing in it came from an exception, so a failed send
 * keeps the text for the next attempt. The HTML message is kept apart from the log and is shown
 * only while the UpdaterHelpers flag is false.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using rensaRen.Web;
using rensaRen.Xaml;

namespace rensaRen
{
    /// <summary>
    /// Вспомогательный класс, логгирующий ошибки. Используется для вывода в UI + на почту
    /// </summary>
    public static class ErrorsLogger
    {
        /// <summary>
        /// Shared by every method; entries accumulate until SendLog clears them.
        /// </summary>
        private static readonly StringBuilder StringBuilder;
        /// <summary>
        /// Holds only the latest HTML-bearing message; a later one replaces it.
        /// </summary>
        private static string _htmlExceptionMessage;
        /// <summary>
        /// True once any exception text is in the log; SendLog uses it to decide whether the log is
        /// worth mailing.
        /// </summary>
        private static bool _hasException;

        static ErrorsLogger()
        {
            if (StringBuilder == null) StringBuilder = new StringBuilder();
        }

        /// <summary>Добавляет в список сообщений Exception</summary>
        public static void AddExceptionToLog(Exception exception)
        {
            if (exception is System.Threading.Tasks.TaskCanceledException) return;
            // Messages containing <html> in any letter case are kept for ShowHtmlException instead
            // of the log, and they do not set _hasException.
            if (!string.IsNullOrEmpty(exception.Message) && exception.Message.ToLower().Contains("<html>"))
            {
                // Ошибка HTML
                _htmlExceptionMessage = exception.Message;
            }
            else
            {
                // Each entry is a time line, the exception's ToString, each inner exception, then
                // a blank line.
                StringBuilder.Append(DateTime.Now.ToLongTimeString());
                StringBuilder.AppendLine(); // перевод строки

                PrintException(exception);

                AddInnerExceptions(exception);

                StringBuilder.AppendLine();// нулевой && outer Exception 
                _hasException = true;
            }
        }

        public static void AddVariableToLog(string variableName, object variableValue)
        {
            try
            {
                // Variable entries do not set _hasException, so a log holding only variables is
                // discarded by SendLog instead of being sent.
                StringBuilder.AppendLine($"VariableName: {variableName},\tVariableValue: {variableValue}");
            }
            catch (Exception exception)
            {
                // A failure while formatting the value, such as a throwing ToString, is logged as
                // an exception instead.
                PrintException(exception);

                AddInnerExceptions(exception);

                StringBuilder.AppendLine();// нулевой && outer Exception 
                _hasException = true;
            }
        }

        /// <summary>
        /// Получение строки лога ErrorsLogger
        /// </summary>
        public static string GetLog()
        {
            return StringBuilder.ToString();
        }

        /// <summary>
        /// Вывод окна с информацией об ошибке получения html
        /// </summary>
        public static void ShowHtmlException()
        {
            // Shows the dialog only when an HTML message was captured, the setting allows it and
            // it has not yet been shown; the flag is set after ShowDialog returns.
            if (!string.IsNullOrEmpty(_htmlExceptionMessage) && UpdaterSettings.ShowHtmlExceptionMessage && !UpdaterHelpers.IsShowedHtmlExceptionMessage)
            {
                var w = new HtmlException(_htmlExceptionMessage);
                w.ShowDialog();
                UpdaterHelpers.IsShowedHtmlExceptionMessage = true;
            }
        }

        /// <summary>
        /// Отправка сообщения с отчетом об ошибках
        /// </summary>
        public static async Task SendLog()
        {
            if (StringBuilder.Length == 0) return;
            // A log with no exception entries is dropped without being sent.
            if (!_hasException)
            {
                StringBuilder.Clear();
                return;
            }
            try
            {
                // получим данные для отправки
                using (var apiClient = ApiClient.CreateClient())
                {
                    var mailData = await apiClient.GetEmailSettings();
                    // If the settings are missing or unavailable, nothing is sent, yet the log is
                    // still cleared below.
                    if (mailData != null && mailData.IsAvailable())
                    {
                        var from = new MailAddress(mailData.Address, "AutoUpdater error report");
                        // The report is sent from and to the same configured address.
                        var to = new MailAddress(mailData.Address);
                        using (var m = new MailMessage(from, to))
                        {
                            m.Subject = "AutoUpdater error report";
                            m.Body = $"Version: {typeof(ErrorsLogger).Assembly.GetName().Version}{Environment.NewLine}" +
                                     $"OS Version: {Environment.OSVersion}{Environment.NewLine}" +
                                     GetLog();
                            m.IsBodyHtml = false;
                            using (var smtp = new SmtpClient(mailData.Host, mailData.Port))
                            {
                                smtp.Credentials = new NetworkCredential(mailData.UserName, mailData.Password);
                                smtp.EnableSsl = true;
                                // ConfigureAwait(true) resumes on the captured synchronization
                                // context, such as the UI thread, when there is one.
                                await smtp.SendMailAsync(m).ConfigureAwait(true);
                            }
                        }
                    }
                }
                // Reached only when nothing threw; any failure leaves both the log and the flag
                // untouched.
                StringBuilder.Clear();
                _hasException = false;
            }
            catch
            {
                // ignore: the log is kept for the next SendLog
            }
        }
        private static void AddInnerExceptions(Exception exception)
        {
            // Walks the InnerException chain: for A wrapping B wrapping C, B and then C are each
            // written after an Inner Exception header.
            while (true)
            {
                if (exception.InnerException != null)
                {
                    StringBuilder.AppendLine("== Inner Exception ==");
                    PrintException(exception.InnerException);
                    exception = exception.InnerException;
                }
                else return;
            }
        }

        private static void PrintException(Exception exception)
        {
            StringBuilder.AppendLine(exception.ToString());
        }
    }
}
