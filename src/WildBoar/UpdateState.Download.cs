using System;
using System.Threading.Tasks;
using WildBoarEx.Runtime;

namespace WildBoar
{
    static partial class UpdateState
    {
        /// <summary>Where the package of the latest version is, on the update server.</summary>
        internal static string LatestDownloadUrl =>
            string.IsNullOrEmpty(UrlPath) ? null : KeepAliveAnchor.ServerUrl.TrimEnd('/') + UrlPath;

        /// <summary>Where a downloaded package waits to be installed.</summary>
        internal static string UpdateZipPath => UpdateClient.StagingPath;

        /// <summary>Reads the server's manifest; a failed read throws with the reason.</summary>
        internal static void CheckForUpdate()
        {
            UpdateClient.CheckResult result = UpdateClient.CheckManifest().GetAwaiter().GetResult();
            if (result.Status == UpdateClient.CheckStatus.NetworkError || result.Status == UpdateClient.CheckStatus.BadManifest
                || result.Status == UpdateClient.CheckStatus.InvalidSignature || result.Status == UpdateClient.CheckStatus.RateLimited)
                throw new InvalidOperationException(result.Status + (string.IsNullOrEmpty(result.Message) ? "" : ": " + result.Message));
        }

        /// <summary>Fetches and checks the package, reporting bytes, total and speed; a refused package throws.</summary>
        internal static async Task DownloadUpdateAsync(IProgress<(long Got, long Total, double Rate)> progress)
        {
            UpdateClient.DownloadResult result = await UpdateClient.DownloadAndStage((got, total, rate) => progress?.Report((got, total, rate)));
            if (result.Status != UpdateClient.DownloadStatus.Ok)
                throw new InvalidOperationException(result.Status + (string.IsNullOrEmpty(result.Message) ? "" : ": " + result.Message));
            SetReadyToApply();
        }
    }
}
