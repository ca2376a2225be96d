/*
 * Checks an update server for a newer release and downloads, verifies and stages it next to the
 * running assembly. CheckManifest fetches and parses the manifest, and only when it is complete
 * and newer does it record the release through UpdateState.SetAvailable. DownloadAndStage then
 * needs that Available phase and UrlPath: it fetches the payload, checks it against the recorded
 * size, SHA-256 hash and signature, and writes it to StagingPath only if all three pass. Both
 * calls share one lazily created HttpClient and report their outcome through a result object
 * rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WildBoarEx.Runtime;
namespace WildBoar
{
    internal static partial class UpdateClient
    {
        internal class CheckResult
        {
            /// <summary>
            /// Starts as NetworkError, so any path that returns without setting Status reads as a
            /// network failure.
            /// </summary>
            internal UpdateClient.CheckStatus Status = UpdateClient.CheckStatus.NetworkError;
            internal string Message = string.Empty;
        }
        internal class DownloadResult
        {
            /// <summary>
            /// Defaults to NetworkError for the same reason: FetchBytes returns null without
            /// touching Status on ordinary HTTP failures and exceptions, and that default is what
            /// the caller sees.
            /// </summary>
            internal UpdateClient.DownloadStatus Status = UpdateClient.DownloadStatus.NetworkError;
            internal string Message = string.Empty;
        }
        internal enum CheckStatus
        {
            UpToDate,
            Available,
            NetworkError,
            BadManifest,
            InvalidSignature,
            RateLimited
        }
        internal enum DownloadStatus
        {
            Ok,
            NetworkError,
            HashMismatch,
            InvalidSignature,
            RateLimited,
            WriteFailed
        }
        /// <summary>
        /// Relative to the server base URL; the leading slash is what the request builder relies on
        /// once it trims the base's trailing slashes.
        /// </summary>
        private const string ManifestPath = "/updates/manifest.json";
        internal const string StagingFileName = "WildBoar.gha.new";
        private static HttpClient _http;
        private static readonly object _httpLock = new object();
        /// <summary>
        /// Double-checked locking: the unlocked null test keeps the common path lock-free, and the
        /// second test inside the lock stops two threads that both saw null from each building a
        /// client.
        /// </summary>
        private static HttpClient GetHttp()
        {
            if (UpdateClient._http == null)
            {
                object @lock = UpdateClient._httpLock;
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(@lock, ref lockTaken);
                    if (UpdateClient._http == null)
                    {
                        // UseProxy = false makes every request go directly, ignoring any system
                        // proxy. The 10-second Timeout applies to every SendAsync in this class,
                        // alongside the per-request cancellation tokens.
                        UpdateClient._http = new HttpClient(new HttpClientHandler
                        {
                            UseProxy = false
                        })
                        {
                            Timeout = TimeSpan.FromSeconds(10.0)
                        };
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(@lock);
                    }
                }
            }
            return UpdateClient._http;
        }
        private static string _librariesDir;
        /// <summary>
        /// Resolved once and cached; the cache is unlocked, so concurrent first reads may each
        /// resolve, but they compute the same value.
        /// </summary>
        internal static string LibrariesDir
        {
            get
            {
                if (UpdateClient._librariesDir == null)
                {
                    UpdateClient._librariesDir = UpdateClient.ResolveLibrariesDir();
                }
                return UpdateClient._librariesDir;
            }
        }
        /// <summary>
        /// Prefers the folder holding this assembly. Assembly.Location can be empty, for example
        /// when the assembly was loaded from bytes, and then the path is built under the roaming
        /// ApplicationData folder from three looked-up segments. Returns an empty string if both
        /// attempts fail.
        /// </summary>
        private static string ResolveLibrariesDir()
        {
            try
            {
                string path = Path.GetDirectoryName(typeof(UpdateClient).Assembly.Location) ?? string.Empty;
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
            }
            catch
            {
            }
            string result;
            try
            {
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string text = Path.Combine(folderPath, Module1.GetLabelTooltip<string>(unchecked(1336123265u + 3329848100u + 2773692583u ^ 1473095543u)), Module1.ResolveSwitchKey<string>(2917519311u - 2909132236u ^ 4121750139u ^ 34387998u ^ 34387998u), Module1.GetUnknownTokenMessage<string>(3230892878u + 730465056u ^ 1810863609u ^ 1810863609u));
                result = text;
            }
            catch
            {
                result = string.Empty;
            }
            return result;
        }
        /// <summary>
        /// Not cached: it is recomputed from LibrariesDir and a looked-up file name on each read.
        /// </summary>
        internal static string StagingPath
        {
            get
            {
                return Path.Combine(UpdateClient.LibrariesDir, Module1.LookupText<string>(unchecked(2605474186u - 1073131423u)));
            }
        }
        /// <summary>
        /// Never throws. Every failure becomes a status, and any unexpected exception is reported
        /// as NetworkError.
        /// </summary>
        internal static async Task<UpdateClient.CheckResult> CheckManifest()
        {
            UpdateClient.CheckResult res = new UpdateClient.CheckResult();
            try
            {
                // FetchString folds every HTTP failure into null, so a rate limit during the check
                // is reported as NetworkError.
                // The manifest's place on the server is the path the client names for it.
                string json = await UpdateClient.FetchString(UpdateClient.PrimaryServerUrl(), UpdateClient.ManifestPath, 3);
                if (json == null)
                {
                    res.Status = UpdateClient.CheckStatus.NetworkError;
                    return res;
                }
                // Valid JSON that is not an object is treated here the same as unparsable text:
                // both give BadManifest.
                Dictionary<string, object> dictionary = MiniJson.ParseObject(json);
                if (dictionary == null)
                {
                    res.Status = UpdateClient.CheckStatus.BadManifest;
                    return res;
                }
                // The six manifest fields are read by keys looked up through Module1. Missing text
                // fields come back empty and a missing number comes back as 0, so the checks below
                // work on plain values.
                string str = UpdateClient.GetStr(dictionary, Module1.GetLabelTooltip<string>(unchecked(2991087723u - 1789216722u - 3305510925u - 900957611u)));
                string str2 = UpdateClient.GetStr(dictionary, Module1.ResolveSearchText<string>(unchecked(1692668745u - 1499166200u) ^ 2943284216u ^ 2943284216u));
                string str3 = UpdateClient.GetStr(dictionary, Module1.ResolveText<string>(unchecked(1778751173u - 2196121022u - 2398824649u - 3235202569u) ^ 353303124u ^ 353303124u));
                long @long = UpdateClient.GetLong(dictionary, Module1.DecodeText<string>(unchecked((380737379u ^ 3165046792u) + 3275770788u) ^ 1636114707u ^ 1636114707u));
                string str4 = UpdateClient.GetStr(dictionary, Module1.ReadText<string>(unchecked(133597229u + 686830085u + 351492258u)));
                string str5 = UpdateClient.GetStr(dictionary, Module1.GetKeyText<string>(unchecked(3135552049u - 3754393055u)));
                // The version test runs before the completeness test. A manifest whose version is
                // present and not newer than the running one reports UpToDate even if its other
                // fields are missing. An equal version, where CompareVersions returns 0, is up to
                // date.
                if (!string.IsNullOrEmpty(str) && UpdateState.CompareVersions(str, UpdateState.CurrentVersion) <= 0)
                {
                    res.Status = UpdateClient.CheckStatus.UpToDate;
                    return res;
                }
                // Only a newer manifest is required to be complete. A size of 0, which GetLong
                // also returns for a missing or unparsable value, makes it BadManifest. The field
                // in str3 is the one field allowed to be empty.
                if (string.IsNullOrEmpty(str) || @long <= 0L || string.IsNullOrEmpty(str2) || string.IsNullOrEmpty(str4) || string.IsNullOrEmpty(str5))
                {
                    res.Status = UpdateClient.CheckStatus.BadManifest;
                    return res;
                }
                UpdateState.SetAvailable(str, str3, str2, @long, str4, str5);
                res.Status = UpdateClient.CheckStatus.Available;
                res.Message = str;
                return res;
            }
            catch
            {
                res.Status = UpdateClient.CheckStatus.NetworkError;
                return res;
            }
        }
        /// <summary>
        /// Requires the Available phase recorded by a successful check. Verifies in a fixed order:
        /// length, then hash, then signature. It writes only after all three pass, so a rejected
        /// download never overwrites an existing staged file.
        /// </summary>
        internal static async Task<UpdateClient.DownloadResult> DownloadAndStage(Action<long, long, double> onProgress = null)
        {
            UpdateClient.DownloadResult res = new UpdateClient.DownloadResult();
            try
            {
                if (UpdateState.CurrentPhase != UpdateState.Phase.Available || string.IsNullOrEmpty(UpdateState.UrlPath))
                {
                    res.Status = UpdateClient.DownloadStatus.NetworkError;
                    // This precondition failure is reported as NetworkError with an explanatory
                    // message.
                    res.Message = Module1.GetParseErrorMessage<string>(unchecked(1525332228u + 2974389645u + 4231337818u));
                    return res;
                }
                byte[] array = await UpdateClient.FetchBytes(UpdateClient.PrimaryServerUrl(), UpdateState.UrlPath, 60, res, onProgress);
                // FetchBytes has already set the status: RateLimited with a message for HTTP 429,
                // otherwise the default NetworkError.
                if (array == null)
                {
                    return res;
                }
                // The cheap byte-count check runs before hashing, and it is reported as a hash
                // mismatch rather than a separate status.
                if (array.Length != UpdateState.Size)
                {
                    res.Status = UpdateClient.DownloadStatus.HashMismatch;
                    res.Message = Module1.GetMessageText<string>(unchecked(3527144651u - 2788591058u) ^ 972077295u ^ 2335359947u ^ 2335359947u);
                    return res;
                }
                // The expected hash is lowered and compared ordinally with the computed hex, so
                // upper-case hex in the manifest still matches. A null expected hash becomes empty
                // and fails the comparison.
                if (!string.Equals(UpdateCrypto.Sha256Hex(array), (UpdateState.Sha256Hex ?? string.Empty).ToLowerInvariant(), StringComparison.Ordinal))
                {
                    res.Status = UpdateClient.DownloadStatus.HashMismatch;
                    res.Message = Module1.GetNoticeText<string>(unchecked((2880319228u ^ 3558342976u) + 2153723254u));
                    return res;
                }
                // The signature covers the version, size, hash and signature the manifest
                // supplied. Together with the hash check, this ties the downloaded bytes to the
                // signed manifest.
                if (!UpdateCrypto.VerifyManifestSignature(UpdateState.LatestVersion, UpdateState.Size, UpdateState.Sha256Hex, UpdateState.SignatureB64))
                {
                    res.Status = UpdateClient.DownloadStatus.InvalidSignature;
                    res.Message = Module1.GetStatusText<string>(unchecked(2749810138u - 4197715066u - 882500603u) ^ 2220261239u);
                    return res;
                }
                try
                {
                    // Failure here is ignored on purpose: if the directory is really unusable,
                    // WriteAllBytes throws next and the outer handler reports WriteFailed.
                    Directory.CreateDirectory(UpdateClient.LibrariesDir);
                }
                catch
                {
                }
                File.WriteAllBytes(UpdateClient.StagingPath, array);
                res.Status = UpdateClient.DownloadStatus.Ok;
                // On success the message carries the staged file's full path.
                res.Message = UpdateClient.StagingPath;
                return res;
            }
            catch (Exception ex)
            {
                res.Status = UpdateClient.DownloadStatus.WriteFailed;
                res.Message = UpdateClient.SafeMessage(ex);
                return res;
            }
        }
        private static string PrimaryServerUrl()
        {
            return KeepAliveAnchor.ServerUrl;
        }
        /// <summary>
        /// Returns the body on a 2xx response and null on anything else, including non-success
        /// codes, timeouts and exceptions.
        /// </summary>
        private static async Task<string> FetchString(string baseUrl, string path, int timeoutSec)
        {
            try
            {
                // The token cancels the request after timeoutSec seconds; the client-wide
                // 10-second Timeout still applies as well.
                using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds((double)timeoutSec)))
                {
                    // Trimming the base's trailing slashes before appending the slash-led path
                    // joins them with exactly one slash.
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, baseUrl.TrimEnd(new char[] { '/' }) + path);
                    using (HttpResponseMessage resp = await UpdateClient.GetHttp().SendAsync(request, cancellationTokenSource.Token).ConfigureAwait(false))
                    {
                        if (!resp.IsSuccessStatusCode)
                        {
                            return null;
                        }
                        return await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the body bytes or null. Only the 429 case writes into result; every other
        /// failure leaves result as it was.
        /// </summary>
        private static async Task<byte[]> FetchBytes(string baseUrl, string path, int timeoutSec, UpdateClient.DownloadResult result, Action<long, long, double> onProgress)
        {
            try
            {
                using (CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds((double)timeoutSec)))
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, baseUrl.TrimEnd(new char[] { '/' }) + path);
                    // ResponseHeadersRead returns as soon as the headers arrive, so the body can
                    // be read in chunks for progress. The same token bounds the send and every
                    // read, so timeoutSec limits the whole download, not just the connection.
                    using (HttpResponseMessage resp = await UpdateClient.GetHttp().SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationTokenSource.Token).ConfigureAwait(false))
                    {
                        if (resp.StatusCode == (HttpStatusCode)429)
                        {
                            result.Status = UpdateClient.DownloadStatus.RateLimited;
                            // Prefers the server's own error text from the JSON body, and falls
                            // back to a looked-up message when there is none.
                            result.Message = await UpdateClient.ReadErrorMessage(resp) ?? Module1.GetUnexpectedCharMessage<string>(unchecked((1690141492u ^ 3187645054u) - 2773565174u) ^ 2876563698u);
                            return null;
                        }
                        if (!resp.IsSuccessStatusCode)
                        {
                            return null;
                        }
                        // Without a Content-Length header, the manifest size is the expected
                        // total, for progress reporting and the buffer size.
                        long total = resp.Content.Headers.ContentLength ?? UpdateState.Size;
                        using (Stream stream = await resp.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            // Pre-sizes the buffer to the expected total so it seldom has to grow;
                            // with no usable total it starts at 4 MiB.
                            using (MemoryStream memoryStream = new MemoryStream(total > 0L ? (int)total : 4194304))
                            {
                                byte[] buffer = new byte[65536];
                                long read = 0L;
                                DateTime start = DateTime.UtcNow;
                                DateTime last = start;
                                long sinceLast = 0L;
                                int count;
                                while ((count = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationTokenSource.Token).ConfigureAwait(false)) > 0)
                                {
                                    memoryStream.Write(buffer, 0, count);
                                    read += count;
                                    sinceLast += count;
                                    // Without a callback, the loop only copies 64 KiB chunks.
                                    if (onProgress == null)
                                    {
                                        continue;
                                    }
                                    DateTime now = DateTime.UtcNow;
                                    double seconds = (now - last).TotalSeconds;
                                    // Throttles reports to at most one every 0.2 seconds; bytes
                                    // keep accumulating in sinceLast between reports.
                                    if (seconds < 0.2)
                                    {
                                        continue;
                                    }
                                    // Speed is measured over the interval since the last report.
                                    // For example, 1,310,720 bytes over 0.25 seconds gives
                                    // 5,242,880 bytes per second.
                                    double speed = sinceLast / seconds;
                                    try
                                    {
                                        // Callback exceptions are swallowed so a faulty progress
                                        // handler cannot abort the download.
                                        onProgress(read, total, speed);
                                    }
                                    catch
                                    {
                                    }
                                    last = now;
                                    sinceLast = 0L;
                                }
                                // A final report follows the loop so the caller sees the completed
                                // count even if the last chunk fell inside the 0.2-second window.
                                // Its speed is the average over the whole download and becomes 0
                                // if no time elapsed.
                                if (onProgress != null && total > 0L)
                                {
                                    double elapsed = (DateTime.UtcNow - start).TotalSeconds;
                                    try
                                    {
                                        onProgress(read, total, elapsed > 0.0 ? read / elapsed : 0.0);
                                    }
                                    catch
                                    {
                                    }
                                }
                                return memoryStream.ToArray();
                            }
                        }
                    }
                }
            }
            catch
            {
                // Timeouts surface here as cancellation exceptions and, like any other error,
                // yield null.
                return null;
            }
        }
        /// <summary>
        /// Returns null, never an empty string, whenever the body is not a JSON object or the
        /// message field is missing or empty, so the caller's ?? fallback applies.
        /// </summary>
        private static async Task<string> ReadErrorMessage(HttpResponseMessage resp)
        {
            try
            {
                Dictionary<string, object> dictionary = MiniJson.ParseObject(await resp.Content.ReadAsStringAsync().ConfigureAwait(false));
                if (dictionary == null)
                {
                    return null;
                }
                string text = UpdateClient.GetStr(dictionary, Module1.GetKeyText<string>(unchecked(3877050814u + 313915251u + 1102410098u) ^ 3811429129u ^ 3811429129u));
                return string.IsNullOrEmpty(text) ? null : text;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// A missing key or null value gives an empty string, and so does any exception from the
        /// conversion, so callers only need to test IsNullOrEmpty.
        /// </summary>
        private static string GetStr(Dictionary<string, object> m, string key)
        {
            string result;
            try
            {
                object value;
                result = ((m.TryGetValue(key, out value) && value != null) ? UpdateClient.InvariantStr(value) : string.Empty);
            }
            catch
            {
                result = string.Empty;
            }
            return result;
        }
        /// <summary>
        /// Tries an integer parse first, then a floating-point parse truncated toward zero:
        /// "1048576.9" becomes 1048576. Missing, null or unparsable values give 0, which
        /// CheckManifest rejects as a size.
        /// </summary>
        private static long GetLong(Dictionary<string, object> m, string key)
        {
            long result;
            try
            {
                object value;
                long num;
                double num2;
                long num3;
                if (!m.TryGetValue(key, out value) || value == null)
                {
                    num3 = 0L;
                }
                else if (long.TryParse(UpdateClient.InvariantStr(value), out num))
                {
                    num3 = num;
                }
                else if (double.TryParse(UpdateClient.InvariantStr(value), out num2))
                {
                    num3 = (long)num2;
                }
                else
                {
                    num3 = 0L;
                }
                result = num3;
            }
            catch
            {
                result = 0L;
            }
            return result;
        }
    }
}
