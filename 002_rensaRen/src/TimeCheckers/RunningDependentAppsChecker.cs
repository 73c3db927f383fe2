/*
 * Once a second, shows on the tray icon whether dependent applications are running. While any is
 * open it sets the off icon and an explanatory tooltip. Otherwise it sets the on icon and the
 * default tooltip. Checks pause while an update is in progress, and icon changes are made on the
 * UI thread through the dispatcher.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using rensaRen.Helpers;

namespace rensaRen.TimeCheckers
{
    public class RunningDependentAppsChecker
    {
        public async void StartLoop()
        {
            await Task.Run(async () =>
            {
                var token = UpdaterHelpers.CancellationTokenSource.Token;

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // The delay is inside the try, so a cancellation is passed to
                        // ProcessException and the loop then exits on the cancelled token.
                        await Task.Delay(1000, token);

                        if (UpdaterHelpers.IsUpdatingProcess)
                            continue;

                        var currentDispatcher = Application.Current.Dispatcher;
                        if (currentDispatcher != null)
                        {
                            if (DependencyAppsWorkStatus.IsAnyOpen())
                            {
                                await currentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    App.NotifyIcon.Icon = Properties.Resources.iconOff;
                                    // If both apps are open, the second assignment wins and msg4
                                    // is shown. If IsAnyOpen is true but neither specific check
                                    // is, the tooltip keeps its previous text.
                                    if (DependencyAppsWorkStatus.IsSaprOpen()) App.NotifyIcon.ToolTipText = Language.GetItem("AutoUpdater", "msg3");
                                    if (DependencyAppsWorkStatus.IsConfiguratorOpen()) App.NotifyIcon.ToolTipText = Language.GetItem("AutoUpdater", "msg4");
                                }));
                            }
                            else
                            {
                                await currentDispatcher.BeginInvoke(new Action(() =>
                                {
                                    App.NotifyIcon.Icon = Properties.Resources.iconOn;
                                    App.NotifyIcon.ToolTipText = Language.GetItem("AutoUpdater", "tt5");
                                }));
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        UpdaterHelpers.ProcessException(exception, true);
                    }
                }
            });
        }
    }
}
