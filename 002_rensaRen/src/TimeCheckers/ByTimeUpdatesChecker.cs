/*
 * Runs periodic update checks in the background until the shared cancellation token fires. It
 * waits in one-second steps while any updater window is open or an update is in progress.
 * Otherwise it sleeps for the interval chosen by UpdaterSettings.UpdateCheckTime. After that sleep
 * it runs the module check and then the full update check on the UI thread, unless an update has
 * been deferred until the dependent apps close.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using rensaRen.Updaters;

namespace rensaRen.TimeCheckers
{
    public class ByTimeUpdatesChecker
    {
        /// <summary>
        /// Milliseconds, indexed by UpdateCheckTime: index 0 is 30 minutes and index 4 is 8 hours.
        /// An index outside 0–4 throws on every pass, and ProcessException handles it.
        /// </summary>
        private static readonly List<int> Intervals = new List<int> { 1800000, 3600000, 7200000, 14400000, 28800000};

        public async void StartLoop()
        {
            await Task.Run(async () =>
            {
                var token = UpdaterHelpers.CancellationTokenSource.Token;

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        if (UpdaterHelpers.IsAnyWindowOpen() || UpdaterHelpers.IsUpdatingProcess)
                        {
                            await Task.Delay(1000, token);
                            continue;
                        }

                        // The window and updating checks run before this long sleep, so their
                        // state can change while it waits. It is not checked again before the
                        // update runs.
                        await Task.Delay(Intervals[UpdaterSettings.UpdateCheckTime], token);

                        // While a deferred update is pending, UpdateAfterClosingChecker runs the
                        // update instead.
                        if (!UpdaterHelpers.UpdateAfterClosing)
                        {
                            if (Application.Current.Dispatcher != null)
                            {
                                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    new ModuleUpdate().CheckAndUpdateModule(false);
                                    new Updater().CheckAndUpdateAll(false);
                                }));
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // A cancelled delay lands here too; the loop then ends because the token
                        // reports cancellation.
                        UpdaterHelpers.ProcessException(exception, true);
                    }
                }
            });
        }
    }
}
