using System;
using System.Threading;
using System.Threading.Tasks;
using Grasshopper.Kernel;

namespace WildBoar
{
    // Grasshopper calls PriorityLoad on classes derived from GH_AssemblyPriority while the
    // assembly is being loaded. We use that early hook to clean up after a previous update
    // and to start the background update schedule.
    public class UpdatePriority : GH_AssemblyPriority
    {
        private static bool _installed;
        public override GH_LoadingInstruction PriorityLoad()
        {
            // Guards against a second PriorityLoad call installing the cleanup and timers twice.
            if (_installed) return GH_LoadingInstruction.Proceed;
            _installed = true;

            try
            {
                UpdateInstaller.CleanupOnStartup();
                StartSchedule();
            }
            catch { /* never block startup */ }

            return GH_LoadingInstruction.Proceed;
        }

        /// <summary>
        /// One check shortly after Grasshopper loads, then one every 24 hours for as long as
        /// the process lives.
        /// </summary>
        private static Timer _dailyTimer;
        private static Timer _onceTimer; // the "once, 15 seconds from now" timer
        private static bool _started;
        internal static Task<UpdateClient.CheckResult> CheckNow()
        {
            // Unlike the scheduled checks, this has no overlap guard.
            return UpdateClient.CheckManifest();
        }

        private static void StartSchedule()
        {
            if (_started) return;
            _started = true;
            // One, 15 seconds from now.
            _onceTimer   = new Timer(OnOnceTimer,   null, TimeSpan.FromSeconds(15), Timeout.InfiniteTimeSpan);
            // Created disarmed so the daily cadence counts from the first check, not from load
            // time.
            _dailyTimer  = new Timer(OnDailyTimer,  null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        private static void OnOnceTimer(object state)
        {
            // Disposing inside its own callback is allowed and frees a timer that would never fire
            // again.
            try { _onceTimer?.Dispose(); } catch { }
            _onceTimer = null;
            // Now arm the daily cadence — 24 hours from now, then every 24 hours after.
            try { _dailyTimer.Change(TimeSpan.FromHours(24), TimeSpan.FromHours(24)); } catch { }
            CheckInBackground();
        }
        private static void OnDailyTimer(object state) => CheckInBackground();

        // A single flag keeps background checks from running concurrently.
        private static int _checking;

        private static void CheckInBackground()
        {
            // CompareExchange claims the flag only when it is 0, so a daily tick that lands while
            // a check is still running is skipped rather than queued.
            if (Interlocked.CompareExchange(ref _checking, 1, 0) != 0) return;
            // If Task.Run throws, the task's finally never runs, so the outer catch must clear the
            // flag or every later check would be skipped.
            try
            {
                Task.Run(() =>
                {
                    try { CheckManifestSync(); }
                    catch { }
                    finally { Interlocked.Exchange(ref _checking, 0); }
                });
            }
            catch { Interlocked.Exchange(ref _checking, 0); }
        }

        private static void CheckManifestSync()
        {
            try
            {
                // Blocking on Result is acceptable here because this runs on a thread-pool thread,
                // never on the host's UI thread.
                var result = UpdateClient.CheckManifest().Result;
                if (result != null && result.Status == UpdateClient.CheckStatus.Available)
                    Logger.Log(Module1.nif<string>(2329539470u - 2070961099u) + result.Message);
            }
            catch { }
        }
    }
}
