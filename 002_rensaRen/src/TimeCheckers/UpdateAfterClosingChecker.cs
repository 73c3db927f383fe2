/*
 * Works with ByTimeUpdatesChecker through the shared UpdateAfterClosing flag. While the flag is
 * set, the timed loop skips its checks, and this loop polls once a second. Once no dependent app
 * is running, this loop runs the updates itself and clears the flag. The full update runs before
 * the module update here, the reverse of the timed loop's order.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using rensaRen.Helpers;
using rensaRen.Updaters;

namespace rensaRen.TimeCheckers
{
    public class UpdateAfterClosingChecker
    {
        /// <summary>
        /// Waits for a deferred update request and runs it once every dependent app is closed.
        /// </summary>
        public async void StartLoop()
        {
            await Task.Run(async () =>
            {
                var token = UpdaterHelpers.CancellationTokenSource.Token;

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(1000, token);

                        if (UpdaterHelpers.IsAnyWindowOpen() || UpdaterHelpers.IsUpdatingProcess)
                            continue;

                        if (!UpdaterHelpers.UpdateAfterClosing)
                            continue;

                        // While a dependent app stays open, the flag stays set and this check
                        // repeats every second.
                        if (!DependencyAppsWorkStatus.IsAnyOpen())
                        {
                            if (Application.Current.Dispatcher != null)
                            {
                                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    new Updater().CheckAndUpdateAll(false);
                                    new ModuleUpdate().CheckAndUpdateModule(false);
                                }));
                            }

                            // The flag is cleared after the dispatched updates complete. It is
                            // also cleared when there is no dispatcher, in which case no update
                            // ran.
                            UpdaterHelpers.UpdateAfterClosing = false;
                        }
                    }
                    catch (Exception exception)
                    {
                        // A cancelled delay arrives here, and the loop then stops because the
                        // token is cancelled.
                        UpdaterHelpers.ProcessException(exception, true);
                    }
                }
            });
        }
    }
}
