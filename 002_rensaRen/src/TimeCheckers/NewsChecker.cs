/*
 * Polls a news feed and shows at most one not-yet-shown item per pass as a custom tray balloon.
 * Each pass starts with a 10-second wait and is skipped while an updater window is open or an
 * update runs. The status from CheckForNewsAsync then picks any extra wait before the next pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using rensaRen.Xaml.News;
using rensaRen.Web;
using rensaRen.Web.Dto;

namespace rensaRen.TimeCheckers
{
    public class NewsChecker
    {
        /// <summary>
        /// These hold the most recently created balloon controls; each new item replaces the
        /// reference.
        /// </summary>
        private NewsOnSite _newsOnSite;
        private NewsOnVk _newsOnVk;

        public Task StartLoopAsync()
        {
            return Task.Run(async () =>
            {
                var token = UpdaterHelpers.CancellationTokenSource.Token;

                while (!token.IsCancellationRequested)
                {
                    // The loop has no try/catch, so a cancellation during any delay ends the
                    // returned task as cancelled.
                    await Task.Delay(10000, token);

                    if (UpdaterHelpers.IsAnyWindowOpen() || UpdaterHelpers.IsUpdatingProcess)
                        continue;

                    var statusCode = await CheckForNewsAsync();
                    // Status 1 adds no extra wait, so the next unseen item can appear about 10
                    // seconds later. Status 0 waits 1,740,000 ms (29 minutes), which with the
                    // 10-second wait gives a cycle of roughly 29 minutes 10 seconds.
                    switch (statusCode)
                    {
                        case -1: // В случае ошибки - подождать 4 минуты
                            await Task.Delay(240000, token);
                            break;
                        case 0: // В случае отсутствия новостей, ожидать полчаса
                            await Task.Delay(1740000, token);
                            break;
                        case 2: // В случае, если все новости показаны, но 4 минуты проверять снова (событие может совпасть с добавлением новости на сайт)
                            await Task.Delay(240000, token);
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Returns -1 on error, 0 when the feed is empty, 2 when every item is shown, and 1 after
        /// showing one item when the feed had several.
        /// </summary>
        private async Task<int> CheckForNewsAsync()
        {
            try
            {
                // CreateSubKey opens the key or creates it, so merely reading the shown ids
                // creates HKCU\LanleTro\News.
                var registryKey = Registry.CurrentUser.CreateSubKey("LanleTro");
                using (registryKey)
                {
                    var newsFolder = registryKey?.CreateSubKey("News");
                    using (newsFolder)
                    {
                        List<long> listOfShowedIds = new List<long>();
                        if (newsFolder != null)
                        {
                            var subKeyNames = newsFolder.GetSubKeyNames();
                            // Subkey names under HKCU\LanleTro\News are the ids already shown. A
                            // non-numeric name throws, and the method returns -1.
                            listOfShowedIds.AddRange(subKeyNames.Select(s => Convert.ToInt64(s)));
                        }

                        using (var apiClient = ApiClient.CreateClient())
                        {
                            var news = await apiClient.GetNewsAsync(DateTime.Now);
                            if (!news.Any())
                                return 0;

                            // Takes the first unseen item in the order the feed returns.
                            var newsItem = news.FirstOrDefault(i => !listOfShowedIds.Contains(i.Id));

                            var currentDispatcher = Application.Current.Dispatcher;
                            // A missing dispatcher also yields 2, even though the item was not
                            // shown.
                            if (newsItem == null || currentDispatcher == null)
                                return 2;

                            var strId = Convert.ToString(newsItem.Id);
                            // A Resource other than "site" or "vk" shows nothing, but still
                            // returns 1 or 2. A null Resource throws here, and the method returns
                            // -1.
                            if (newsItem.Resource.Equals("site"))
                            {
                                await currentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    // The Russian title is used when the current language is among
                                    // the Russian web languages; otherwise the English title is
                                    // used.
                                    _newsOnSite = new NewsOnSite(
                                        Language.RusWebLanguages.Contains(Language.CurrentLanguageName) ? newsItem.NameRu : newsItem.NameEn,
                                        strId, newsItem.Url);
                                    App.NotifyIcon.ShowCustomBalloon(_newsOnSite, PopupAnimation.None, null);
                                }));
                            }
                            else if (newsItem.Resource.Equals("vk"))
                            {
                                await currentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    _newsOnVk = new NewsOnVk(strId, newsItem.Url);
                                    App.NotifyIcon.ShowCustomBalloon(_newsOnVk, PopupAnimation.None, null);
                                }));
                            }

                            // Counts the whole feed, not the unseen items. For example, with 3
                            // items and 2 already shown, the third is shown and 1 is returned. The
                            // next pass finds nothing unseen and returns 2.
                            return news.Count > 1 ? 1 : 2;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                UpdaterHelpers.ProcessException(exception, true);
                return -1;
            }
        }
    }
}
