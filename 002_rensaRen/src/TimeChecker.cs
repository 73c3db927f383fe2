/*
 * Runs a background STA thread that sleeps for the configured interval, then queues the module and
 * full update checks on the UI dispatcher, unless updating is deferred until closing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace rensaRen
{
    public class TimeChecker
    {
        // вермя в мс
        private static readonly List<int> Intervals = new List<int> { 1800000, 3600000, 7200000, 14400000, 28800000 };
        private static Thread _worker;

        public void StartTimer()
        {
            _worker = new Thread(WorkAll);
            _worker.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive on exit.
            _worker.IsBackground = true;
            _worker.Start();
        }

        public void StopTimer()
        {
            // Requires StartTimer to have run first. _worker is static, so the most recently
            // started thread is the one aborted.
            _worker.Abort();
        }

        private void WorkAll()
        {
            try
            {
                while (true)
                {
                    // UpdateCheckTime indexes Intervals: 0 waits 1800000 ms (30 minutes), 2 waits
                    // 7200000 ms (two hours) and 4 waits 28800000 ms (eight hours). The first
                    // check comes only after one full interval.
                    Thread.Sleep(Intervals[UpdaterSettings.UpdateCheckTime]);
                    // BeginInvoke runs the checks on the UI thread without waiting, so this loop
                    // goes straight back to sleep.
                    if (!UpdaterHelpers.UpdateAfterClosing)
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ModuleUpdate.CheckAndUpdateModule(false);
                            Updater.ChekAndUpdateAll(false);
                        }));
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
