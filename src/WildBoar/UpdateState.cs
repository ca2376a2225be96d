/*
 * Keeps one process-wide record of the update offer in static properties: its phase, the offered
 * version with its download details, and the version the user chose to hide. It saves that record
 * as XML under the user's application data folder and raises StateChanged so the toolbar badge can
 * redraw. Load restores the record from the file. Each transition method changes the properties,
 * then calls Save, then FireChanged. ShouldBadgeToolbar works out whether the badge shows from the
 * phase and from comparing the stored latest version with the version in the embedded manifest
 * resource. Every path here catches and silences its own exceptions.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace WildBoar
{
    // Shared, persistent state machine for the badge lifecycle.
    // States: None (hidden), Available, ReadyToApply,
    //         Ignored (hidden for a specific version).
    static partial class UpdateState
    {
        /// <summary>
        /// Load parses this member's name from the file with Enum.TryParse, so renaming a member
        /// makes files already on disk fall back to None.
        /// </summary>
        internal enum Phase { None, Available, ReadyToApply, Ignored, Checking, Downloading, Error }

        /// <summary>
        /// Unlike the other properties, this setter is public to the assembly; assigning it
        /// directly neither saves nor raises StateChanged until the next transition does.
        /// </summary>
        internal static Phase CurrentPhase { get; set; }
        internal static string LatestVersion { get; private set; }
        internal static string Notes { get; private set; }
        internal static string UrlPath { get; private set; }
        internal static long Size { get; private set; }
        internal static string Sha256Hex { get; private set; }
        internal static string SignatureB64 { get; private set; }
        internal static string IgnoredVersion { get; private set; } // version hidden via Ignore

        // Fires so the toolbar badge refreshes.
        internal static event Action StateChanged;

        static String StatePath
        {
            get
            {
                return System.IO.Path.Combine(
                    System.IO.Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "Quanetor",
                        "Wildboar"),
                    "update-state.xml");
            }
        }

        // Running version, parsed from the embedded manifest.txt resource.
        internal static String CurrentVersion
        {
            get
            {
                try
                {
                    System.Reflection.Assembly asm =
                        typeof(UpdateState).Assembly;
                    String[] names = asm.GetManifestResourceNames();
                    int i = 0;
                    for (; i < names.Length; i++)
                    {
                        // Resource names carry a namespace prefix, hence EndsWith; the first match
                        // wins and the ordinal match is case-sensitive.
                        if (!names[i].EndsWith(
                            "manifest.txt", StringComparison.Ordinal))
                        {
                            continue;
                        }

                        using (Stream s = asm.GetManifestResourceStream(names[i]))
                        using (StreamReader r = new StreamReader(s))
                        {
                            // Trim removes a trailing newline in the resource, so "1.2.0\n"
                            // compares as "1.2.0".
                            return (r.ReadToEnd() ?? String.Empty).Trim();
                        }
                    }
                }
                catch { }

                // Fallback when no resource matches or reading fails; "0.0.0" ranks below any
                // version with a nonzero part, so ResetIfCaughtUp will not clear such an offer.
                return "0.0.0";
            }
        }

        // Toolbar badge visibility.
        internal static bool ShouldBadgeToolbar
        {
            get
            {
                // Plain ordinal string equality, so an ignored "1.2" does not hide an offered
                // "1.2.0", although CompareVersions ranks the two as equal.
                if (CurrentPhase == Phase.Available)
                    return !String.Equals(LatestVersion, IgnoredVersion, StringComparison.Ordinal);

                // Orange stays only until the user has actually seen/run the
                // update (i.e., they are now on the latest version).
                if (CurrentPhase == Phase.ReadyToApply)
                {
                    // A null latest version counts as "0.0.0", which makes caughtUp true and hides
                    // the badge.
                    bool caughtUp =
                        CompareVersions(
                            LatestVersion ?? "0.0.0",
                            CurrentVersion) <= 0;
                    return !caughtUp;
                }

                // None, Ignored and every other phase never show the badge.
                return false;
            }
        }

        // ---- transitions ----

        internal static void SetAvailable(
            String version,
            String notes,
            String urlPath,
            long size,
            String sha256Hex,
            String signatureB64)
        {
            try
            {
                // Every offer field is overwritten before Save so the file holds one whole offer.
                // IgnoredVersion is kept, so offering the ignored version again sets Available
                // while ShouldBadgeToolbar still hides it.
                LatestVersion = version;
                Notes = notes ?? String.Empty;
                UrlPath = urlPath;
                Size = size;
                Sha256Hex = sha256Hex;
                SignatureB64 = signatureB64;
                CurrentPhase = Phase.Available;
                Save();
                FireChanged();
            }
            catch { }
        }

        internal static void SetReadyToApply()
        {
            try
            {
                CurrentPhase = Phase.ReadyToApply;
                Save();
                FireChanged();
            }
            catch { }
        }

        /// <summary>
        /// Stores the version offered right now; a later SetAvailable with a different version
        /// brings the badge back.
        /// </summary>
        internal static void IgnoreCurrent()
        {
            try
            {
                IgnoredVersion = LatestVersion;
                CurrentPhase = Phase.Ignored;
                Save();
                FireChanged();
            }
            catch { }
        }

        // If already at latest, drop to None.
        internal static void ResetIfCaughtUp()
        {
            try
            {
                // Already None: no save and no event.
                if (CurrentPhase == Phase.None) return;
                // With no known latest version there is nothing to compare, so the phase simply
                // drops to None.
                if (String.IsNullOrEmpty(LatestVersion))
                {
                    CurrentPhase = Phase.None;
                    Save();
                    FireChanged();
                    return;
                }

                int cmp = CompareVersions(
                    CurrentVersion, LatestVersion);
                // The running version is equal or newer, e.g. current "1.3", latest "1.2.9": 3 - 2
                // = 1, so the phase resets. This also clears Ignored, but IgnoredVersion stays.
                if (cmp >= 0)
                {
                    CurrentPhase = Phase.None;
                    Save();
                    FireChanged();
                }
            }
            catch { }
        }

        // Compare of dotted numeric versions. Negative / 0 / positive.
        internal static int CompareVersions(String a, String b)
        {
            int[] va = ParseVersion(a);
            int[] vb = ParseVersion(b);
            // Missing parts count as 0, so "1.2" equals "1.2.0". Parts compare as numbers: "1.10"
            // against "1.9" gives 10 - 9 = 1.
            int n = Math.Max(va.Length, vb.Length);
            int i = 0;

            for (; i < n; i++)
            {
                int x = (
                    i < va.Length) ? va[i] : 0;
                int y;
                if (i < vb.Length)
                {
                    y = vb[i];
                }
                else
                {
                    y = 0;
                }

                if (x != y)
                {
                    // Returns the difference, not -1 or 1; callers only test the sign.
                    return x - y;
                }
            }

            return 0;
        }

        static int[] ParseVersion(String v)
        {
            try
            {
                string[] parts = (v ?? String.Empty).Split(
                    new char[] { '.' });
                int[] outv = new int[parts.Length];
                int i = 0;
                for (; i < parts.Length; i++)
                {
                    int n;
                    // A part that is not a number becomes 0, e.g. "2.0-beta" gives [2, 0], and an
                    // empty or null string gives [0].
                    outv[i] = (Int32.TryParse(
                        parts[i], out n) ? n : 0);
                }
                return outv;
            }
            catch { }

            return new int[1] { 0 };
        }

        static void FireChanged()
        {
            try
            {
                // Copying to a local keeps a handler removed between the check and the call from
                // causing a null call. An exception from one handler stops the handlers after it
                // in the list and is swallowed.
                Action h = StateChanged;
                if (h != null) h();
            }
            catch { }
        }

        // ---- persistence ----

        internal static void Load()
        {
            try
            {
                // Set first, so a file whose Phase element is missing or unknown loads as None. If
                // the XML fails to parse, the phase is None while the other properties keep their
                // earlier values.
                CurrentPhase = Phase.None;

                if (!File.Exists(StatePath))
                {
                    // No file yet: every field is cleared.
                    string npEmpty = String.Empty;
                    LatestVersion = npEmpty;
                    Notes = npEmpty;
                    UrlPath = npEmpty;
                    Sha256Hex = npEmpty;
                    SignatureB64 = npEmpty;
                    Size = 0;
                    IgnoredVersion = String.Empty;
                    return;
                }

                XElement doc = XDocument.Load(StatePath).Root;
                if (doc == null) return;

                Phase p;
                // TryParse is case-sensitive and also takes numbers, e.g. "2" becomes
                // ReadyToApply.
                if (Enum.TryParse<Phase>(
                    doc.Element(XName.Get("Phase")) == null
                        ? null
                        : (string)doc.Element(
                            XName.Get("Phase")), out p))
                {
                    CurrentPhase = p;
                }

                LatestVersion = (string)doc.Element(
                    XName.Get("Latest")) ?? String.Empty;
                Notes = (string)doc.Element(
                    XName.Get("Notes")) ?? String.Empty;
                UrlPath = (string)doc.Element(
                    XName.Get("Url")) ?? String.Empty;

                long sz;
                // A missing Size element gives null, TryParse fails and Size becomes 0.
                if (Int64.TryParse(
                    (string)doc.Element(XName.Get("Size")), out sz))
                {
                    Size = sz;
                }
                else
                {
                    Size = 0;
                }

                Sha256Hex = (string)doc.Element(
                    XName.Get("Sha256")) ?? String.Empty;
                SignatureB64 = (string)doc.Element(
                    XName.Get("Signature")) ?? String.Empty;
                IgnoredVersion = (string)doc.Element(
                    XName.Get("Ignored")) ?? String.Empty;
            }
            catch { }
        }

        static void Save()
        {
            try
            {
                // Creates the folder on each save; this does nothing if it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(StatePath));
                // Element names must match the ones Load reads. A failed write is swallowed, so
                // the file can lag behind the in-memory state, yet callers still raise
                // StateChanged.
                new XDocument(new object[] {
                    new XElement(XName.Get("UpdateState"), new object[] {
                        new XElement(XName.Get("Phase"), CurrentPhase.ToString()),
                        new XElement(XName.Get("Latest"), LatestVersion ?? String.Empty),
                        new XElement(XName.Get("Notes"), Notes ?? String.Empty),
                        new XElement(XName.Get("Url"), UrlPath ?? String.Empty),
                        new XElement(XName.Get("Size"),
                            (object)Size),
                        new XElement(XName.Get("Sha256"), Sha256Hex ?? String.Empty),
                        new XElement(XName.Get("Signature"), SignatureB64 ?? String.Empty),
                        new XElement(XName.Get("Ignored"), IgnoredVersion ?? String.Empty)
                    })
                }).Save(StatePath);
            }
            catch { }
        }
    }
}
