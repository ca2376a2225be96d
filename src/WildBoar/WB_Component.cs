/*
 * Runs every derived Grasshopper component's solve only after an authentication check passes.
 * SolveInstance calls IsAuthorized, which gets a session from a static cache shared by all
 * subclasses and passes it to NativeAuthBridge.trt. SolveInstanceCore runs only when that returns
 * true. The cache keeps a loaded session for under five seconds before it calls
 * KeepAliveAnchor.tui again.
 */
using System;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Rhino;
using WildBoarEx.Runtime;

namespace WildBoar
{
    /// <summary>
    /// Base class that requires authentication before running.
    /// </summary>
    public abstract class WB_Component : GH_Component
    {
        // ── Auth Cache (static, shared across all WB components) ─────
        private static readonly TimeSpan AuthCacheTtl = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Guards the three cache fields below, which are read and written together.
        /// </summary>
        private static readonly object _authLock = new object();
        private static AuthSessionData _authCache;
        private static bool _authCacheLoaded;
        private static DateTime _authCacheTime = DateTime.MinValue;

        protected WB_Component(string name, string nickname, string description,
            string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }

        /// <summary>
        /// Sealed, so subclasses put their work in SolveInstanceCore and cannot bypass the check.
        /// </summary>
        protected sealed override void SolveInstance(IGH_DataAccess DA)
        {
            if (!IsAuthorized())
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "\u25b2 API Key 認証が必要です / API Key required");
                return;
            }

            SolveInstanceCore(DA);
        }

        protected abstract void SolveInstanceCore(IGH_DataAccess DA);

        /// <summary>
        /// キャッシュ付き認証チェック。
        /// </summary>
        private static bool IsAuthorized()
        {
            bool authenticated = false;
            // Any exception, including a missing native library or entry point, yields false
            // instead of failing the solve.
            try
            {
                var session = GetAuthCache();
                if (session != null)
                {
                    authenticated = NativeAuthBridge.trt(session);
                }
            }
            catch (System.DllNotFoundException) { authenticated = false; }
            catch (System.EntryPointNotFoundException) { authenticated = false; }
            catch { authenticated = false; }

            return authenticated;
        }

        private static AuthSessionData GetAuthCache()
        {
            AuthSessionData session = null;

            var now = DateTime.UtcNow;

            lock (_authLock)
            {
                // Example: if the session is loaded at 10.0s, a call at 14.9s gets the cached
                // value. At 15.0s the elapsed time equals the TTL, which is not less than it, so
                // the session is reloaded. A null session is cached the same way.
                if (_authCacheLoaded && (now - _authCacheTime) < AuthCacheTtl)
                    return _authCache;
            }

            // The fetch runs outside the lock, so concurrent callers may each fetch, and the last
            // write wins.
            try
            {
                session = KeepAliveAnchor.tui();
            }
            catch
            {
                // On failure this falls back to the previous session, or null if there was none.
                // The timestamp is still renewed, so that value is reused for another five
                // seconds.
                session = _authCache;
            }

            lock (_authLock)
            {
                _authCache = session;
                _authCacheLoaded = true;
                _authCacheTime = now;
                return _authCache;
            }
        }
    }
}
