/*
 * Runs two background polling threads that hand their work to the WPF dispatcher. One checks every
 * second whether an update was deferred through UpdaterHelpers.UpdateAfterClosing. Once none of
 * the processes named acad, revit or wellatix is running, it queues the updater and module update
 * on the UI thread and ends. The other fetches a news XML feed about once a minute and keeps
 * entries whose date window contains the current time and whose Id is not a subkey of the user's
 * News registry key. For each one it shows a tray balloon through App.NotifyIcon.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using rensaRen.Xaml.Updater;
using MessageBox = System.Windows.MessageBox;

namespace rensaRen
{
    public class UpdateAfterClosing
    {
        /// <summary>
        /// Static, so every instance shares this one reference: a second StartTimer call replaces
        /// it, and Work aborts whichever thread the field holds at that moment.
        /// </summary>
        private static System.Threading.Thread _worker;

        public void StartTimer()
        {
            _worker = new System.Threading.Thread(Work);
            _worker.SetApartmentState(System.Threading.ApartmentState.STA);
            // As a background thread it does not keep the process alive when the application
            // exits.
            _worker.IsBackground = true;
            _worker.Start();
        }

        private void Work()
        {
            try
            {
                while (true)
                {
                    // The flag is read only after the sleep, so the earliest reaction comes one
                    // second after the flag is set.
                    System.Threading.Thread.Sleep(1000);

                    if (UpdaterHelpers.UpdateAfterClosing)
                    {
                        bool isAutocad = UpdaterHelpers.Check_IsOpen("acad");
                        bool isRevit = UpdaterHelpers.Check_IsOpen("revit");
                        bool isLanleTroConfig = UpdaterHelpers.Check_IsOpen("wellatix");

                        // Updates run only when all three processes are closed; while any one is
                        // open the loop keeps polling every second.
                        if (!isLanleTroConfig && !isAutocad && !isRevit)
                        {
                            // BeginInvoke only queues the two update calls on the UI thread and
                            // returns, so the flag reset and abort below happen before the updates
                            // actually run.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                Updater.ChekAndUpdateAll(false);
                                ModuleUpdate.CheckAndUpdateModule(false);
                            }));
                            // The flag is cleared so that no later poll acts on the same deferred
                            // update again.
                            UpdaterHelpers.UpdateAfterClosing = false;
                            // Aborting ends the loop; the exception this raises in the current
                            // thread is absorbed by the empty catch below.
                            _worker.Abort();
                        }
                    }
                }
            }
            catch
            {
                // ignore
            }
        }
    }

    public class NewsChecker
    {
        private static System.Threading.Thread _worker;

        public void StartTimer()
        {
            _worker = new System.Threading.Thread(Work);
            _worker.SetApartmentState(System.Threading.ApartmentState.STA);
            _worker.IsBackground = true;
            _worker.Start();
        }

        private void Work()
        {
            try
            {
                while (true)
                {
                    // While a news message is marked as shown, the loop rechecks every second and
                    // downloads nothing; once the flag clears, a full minute passes before the
                    // next fetch.
                    if (UpdaterHelpers.IsShowedNewsMessage)
                    {
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }

                    System.Threading.Thread.Sleep(60000);

                    // A failed download or parse returns false, and this round is skipped until
                    // the next minute.
                    if (GetConfigFileFromSite(out var xmlDocument))
                    {
                        if (xmlDocument.DocumentElement != null)
                        {
                            // CreateSubKey opens the key or creates it when absent; the
                            // null-conditional and using both tolerate a null result.
                            var regCurrentUser = Registry.CurrentUser.CreateSubKey("LanleTro");
                            using (regCurrentUser)
                            {
                                var thisUserNews = regCurrentUser?.CreateSubKey("News");
                                using (thisUserNews)
                                {
                                    var thisUserNewsIds = new List<string>();
                                    if (thisUserNews != null)
                                    {
                                        // Only subkey names are collected and treated as ids of
                                        // news already handled; for example, subkeys "12" and "15"
                                        // suppress entries whose Id is 12 or 15, and values under
                                        // News are ignored.
                                        foreach (string valueName in thisUserNews.GetSubKeyNames())
                                        {
                                            thisUserNewsIds.Add(valueName);
                                        }
                                    }
                                    foreach (XmlNode newsNode in xmlDocument.DocumentElement.GetElementsByTagName("News"))
                                    {
                                        if (newsNode.Attributes != null)
                                        {
                                            // An entry without a StartDate, EndDate, Id, Resource or
                                            // Uri attribute is skipped.
                                            if (DateTime.TryParse(newsNode.Attributes["StartDate"]?.Value, out DateTime startDate) &&
                                                DateTime.TryParse(newsNode.Attributes["EndDate"]?.Value, out DateTime endDate))
                                            {
                                                // Both bounds are inclusive and compared with local
                                                // time; an EndDate without a time part parses as
                                                // midnight, so that last day stops matching right
                                                // after 00:00.
                                                if (DateTime.Now >= startDate && DateTime.Now <= endDate)
                                                {
                                                    var newsId = newsNode.Attributes["Id"]?.Value;
                                                    if (!string.IsNullOrEmpty(newsId))
                                                    {
                                                        if (!thisUserNewsIds.Contains(newsId))
                                                        {
                                                            var newsResource = newsNode.Attributes["Resource"]?.Value;
                                                            if (!string.IsNullOrEmpty(newsResource) && newsNode.Attributes["Uri"] != null)
                                                            {
                                                                // The two resource checks are independent, and any
                                                                // Resource value other than these two shows nothing.
                                                                if (newsResource.Equals("site"))
                                                                {
                                                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                                    {
                                                                        // The title comes from Name when the current
                                                                        // language is in RusWebLanguages, otherwise from
                                                                        // NameEn, which may be missing and so null.
                                                                        var newsOnSite = new Xaml.News.NewsOnSite(
                                                                            Language.RusWebLanguages.Contains(Language.CurrentLanguageName)
                                                                                ? newsNode.Attributes["Name"]?.Value
                                                                                : newsNode.Attributes["NameEn"]?.Value,
                                                                            newsId,
                                                                            newsNode.Attributes["Uri"].Value);
                                                                        App.NotifyIcon.ShowCustomBalloon(newsOnSite, System.Windows.Controls.Primitives.PopupAnimation.None, null);
                                                                    }));
                                                                }

                                                                if (newsResource.Equals("vk"))
                                                                {
                                                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                                    {
                                                                        var newsOnVk = new Xaml.News.NewsOnVk(
                                                                            newsId,
                                                                            newsNode.Attributes["Uri"].Value);
                                                                        App.NotifyIcon.ShowCustomBalloon(newsOnVk, System.Windows.Controls.Primitives.PopupAnimation.None, null);
                                                                    }));
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception inside the loop is reported and ends the thread, so news checking
                // stops until StartTimer is called again.
                AppMetrica.SendException(exception);
            }
        }

        public static bool GetConfigFileFromSite(out XmlDocument xmlDocument)
        {
            // A null XmlResolver stops LoadXml from fetching external resources that the
            // downloaded document references.
            xmlDocument = new XmlDocument { XmlResolver = null };
            try
            {
                WebClient webClient = new WebClient { Proxy = Proxy.GetWebProxy() };
                string xml;
                using (webClient)
                {
                    xml = webClient.DownloadString("https://www.news-feed.example/Downloads/News.xml");
                }

                xmlDocument.LoadXml(xml);

                return true;
            }
            catch (Exception)
            {
                // Network, HTTP and XML parse errors all land here; the caller then sees false and
                // ignores the out document.
                return false;
            }
        }
    }
}
