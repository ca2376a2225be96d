// Stand-in for the missing Module1, the table that the plug-in reads its hidden strings from.
// Nothing here decodes or holds those strings: each call returns a stable token made from its
// key alone, a GUID string that starts with a letter, so it serves as id, XML name, file name,
// settings key and label alike. Calls with the same key give the same token, whatever the
// method name.
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Every lookup in this table ends in Token. The generic overloads hash the text "#" followed by
/// the key's decimal digits, and the string overloads hash the key text itself. Nothing is stored,
/// so each call costs one MD5 and the results never vary between runs.
/// </summary>
internal abstract class Module1
{
    /// <summary>
    /// Abstract with a protected constructor, so the table is used only through its statics; the
    /// derived classes below add nothing and just expose those statics under other names.
    /// </summary>
    protected Module1() { }

    /// <summary>The token for a key: an MD5 of its bytes laid out as a GUID, first digit a-f.</summary>
    internal static string Token(string key)
    {
        byte[] hash;
        // A null key is hashed as though it were empty instead of throwing; MD5 yields 16 bytes,
        // the exact length the Guid byte-array constructor requires, so no padding or trimming is
        // needed.
        using (MD5 md5 = MD5.Create()) hash = md5.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
        // The GUID's text starts with the high nibble of byte 3; map it onto a-f.
        hash[3] = (byte)(((0xA + (hash[3] >> 4) % 6) << 4) | (hash[3] & 0x0F));
        // The default format is 36 characters: 32 lower-case hex digits grouped 8-4-4-4-12 with
        // hyphens, so the result holds only a-f, 0-9 and '-', and its first character is a letter.
        return new Guid(hash).ToString();
    }

    /// <summary>
    /// The string is boxed and then cast to T, so T must be string, object or an interface that
    /// string implements; any other T throws InvalidCastException when called. For example, key 5
    /// hashes the text "#5".
    /// </summary>
    private static T Of<T>(uint key) => (T)(object)Token("#" + key);

    /// <summary>
    /// Hashes the literal text "ReleaseMarker", so it equals Token("ReleaseMarker") and every
    /// string overload given that text; it is computed again on each read.
    /// </summary>
    internal static string ReleaseMarker => Token(nameof(ReleaseMarker));

    /// <summary>
    /// One shared, stateless instance; L.Get(k) returns the same as Token(k).
    /// </summary>
    internal static readonly KeyedTexts L = new KeyedTexts();

    internal sealed class KeyedTexts
    {
        /// <summary>
        /// Instance method for callers holding L; it keeps no state of its own.
        /// </summary>
        internal string Get(string key) => Token(key);
    }
    /// <summary>
    /// Every method from here on comes as a pair: the generic form takes a numeric key through Of,
    /// and the string form passes its key to Token. So DecodeText&lt;string&gt;(5u),
    /// FetchText&lt;string&gt;(5u) and DecodeText("#5") all return one token, and a string key that
    /// begins with '#' can match a numeric key.
    /// </summary>
    internal static T DecodeText<T>(uint key) => Of<T>(key);
    internal static string DecodeText(string key) => Token(key);
    internal static T FetchText<T>(uint key) => Of<T>(key);
    internal static string FetchText(string key) => Token(key);
    internal static T GetCopyCheckText<T>(uint key) => Of<T>(key);
    internal static string GetCopyCheckText(string key) => Token(key);
    internal static T GetDigitsSettingKey<T>(uint key) => Of<T>(key);
    internal static string GetDigitsSettingKey(string key) => Token(key);
    internal static T GetDigitsSettingName<T>(uint key) => Of<T>(key);
    internal static string GetDigitsSettingName(string key) => Token(key);
    internal static T GetEmptyResultText<T>(uint key) => Of<T>(key);
    internal static string GetEmptyResultText(string key) => Token(key);
    /// <summary>
    /// Any text read for display, such as an error or a label, comes out as a GUID-shaped token
    /// rather than words.
    /// </summary>
    internal static T GetErrorText<T>(uint key) => Of<T>(key);
    internal static string GetErrorText(string key) => Token(key);
    internal static T GetExtensionText<T>(uint key) => Of<T>(key);
    internal static string GetExtensionText(string key) => Token(key);
    internal static T GetFallbackErrorText<T>(uint key) => Of<T>(key);
    internal static string GetFallbackErrorText(string key) => Token(key);
    internal static T GetFormatPrefix<T>(uint key) => Of<T>(key);
    internal static string GetFormatPrefix(string key) => Token(key);
    internal static T GetFormatText<T>(uint key) => Of<T>(key);
    internal static string GetFormatText(string key) => Token(key);
    internal static T GetHintFontName<T>(uint key) => Of<T>(key);
    internal static string GetHintFontName(string key) => Token(key);
    internal static T GetIdentifierText<T>(uint key) => Of<T>(key);
    internal static string GetIdentifierText(string key) => Token(key);
    internal static T GetInitMessage<T>(uint key) => Of<T>(key);
    internal static string GetInitMessage(string key) => Token(key);
    internal static T GetInputTooltip<T>(uint key) => Of<T>(key);
    internal static string GetInputTooltip(string key) => Token(key);
    /// <summary>
    /// AuthClient2 takes a response header's name from GetKeyText&lt;string&gt;(0x2A51C3E8u), so
    /// the header it looks up is named by that token.
    /// </summary>
    internal static T GetKeyText<T>(uint key) => Of<T>(key);
    internal static string GetKeyText(string key) => Token(key);
    internal static T GetLabelText<T>(uint key) => Of<T>(key);
    internal static string GetLabelText(string key) => Token(key);
    internal static T GetLabelTooltip<T>(uint key) => Of<T>(key);
    internal static string GetLabelTooltip(string key) => Token(key);
    internal static T GetLogMessage<T>(uint key) => Of<T>(key);
    internal static string GetLogMessage(string key) => Token(key);
    internal static T GetLoginText<T>(uint key) => Of<T>(key);
    internal static string GetLoginText(string key) => Token(key);
    internal static T GetMessageFieldText<T>(uint key) => Of<T>(key);
    internal static string GetMessageFieldText(string key) => Token(key);
    /// <summary>
    /// ExtractErrorMessage uses the GetMessageText token as the JSON field to read. A JSON reply's
    /// message is found only under a field named exactly by that token; otherwise the caller falls
    /// back to "HTTP " plus the status code.
    /// </summary>
    internal static T GetMessageText<T>(uint key) => Of<T>(key);
    internal static string GetMessageText(string key) => Token(key);
    internal static T GetMissingParenMessage<T>(uint key) => Of<T>(key);
    internal static string GetMissingParenMessage(string key) => Token(key);
    internal static T GetNoticeText<T>(uint key) => Of<T>(key);
    internal static string GetNoticeText(string key) => Token(key);
    internal static T GetParseErrorMessage<T>(uint key) => Of<T>(key);
    internal static string GetParseErrorMessage(string key) => Token(key);
    internal static T GetPasswordRequiredText<T>(uint key) => Of<T>(key);
    internal static string GetPasswordRequiredText(string key) => Token(key);
    internal static T GetProgressText<T>(uint key) => Of<T>(key);
    internal static string GetProgressText(string key) => Token(key);
    internal static T GetResultText<T>(uint key) => Of<T>(key);
    internal static string GetResultText(string key) => Token(key);
    internal static T GetServerFieldText<T>(uint key) => Of<T>(key);
    internal static string GetServerFieldText(string key) => Token(key);
    internal static T GetStatusText<T>(uint key) => Of<T>(key);
    internal static string GetStatusText(string key) => Token(key);
    /// <summary>
    /// Logger names the session file with GetStoredText&lt;string&gt;(0x5EED0004u), so the file
    /// under the WildBoar folder has a 36-character GUID-shaped name and no extension;
    /// StoredValueTwo comes from the same method under another key.
    /// </summary>
    internal static T GetStoredText<T>(uint key) => Of<T>(key);
    internal static string GetStoredText(string key) => Token(key);
    /// <summary>
    /// Logger's DefaultServerUrl and StoredValueOne come from here, each under its own key, so both
    /// are GUID-shaped tokens; the server setting falls back to such a token whenever no setting is
    /// stored.
    /// </summary>
    internal static T GetStoredValue<T>(uint key) => Of<T>(key);
    internal static string GetStoredValue(string key) => Token(key);
    internal static T GetSuccessLogText<T>(uint key) => Of<T>(key);
    internal static string GetSuccessLogText(string key) => Token(key);
    internal static T GetUnexpectedCharMessage<T>(uint key) => Of<T>(key);
    internal static string GetUnexpectedCharMessage(string key) => Token(key);
    internal static T GetUnknownTokenMessage<T>(uint key) => Of<T>(key);
    internal static string GetUnknownTokenMessage(string key) => Token(key);
    internal static T GetUsernameRequiredText<T>(uint key) => Of<T>(key);
    internal static string GetUsernameRequiredText(string key) => Token(key);
    internal static T GetWarningPrefix<T>(uint key) => Of<T>(key);
    internal static string GetWarningPrefix(string key) => Token(key);
    internal static T GetWarningSuffix<T>(uint key) => Of<T>(key);
    internal static string GetWarningSuffix(string key) => Token(key);
    internal static T LookupText<T>(uint key) => Of<T>(key);
    internal static string LookupText(string key) => Token(key);
    internal static T ReadText<T>(uint key) => Of<T>(key);
    internal static string ReadText(string key) => Token(key);
    internal static T ResolveAccessibleName<T>(uint key) => Of<T>(key);
    internal static string ResolveAccessibleName(string key) => Token(key);
    internal static T ResolveFallbackKey<T>(uint key) => Of<T>(key);
    internal static string ResolveFallbackKey(string key) => Token(key);
    internal static T ResolveLabel<T>(uint key) => Of<T>(key);
    internal static string ResolveLabel(string key) => Token(key);
    internal static T ResolveLaunchText<T>(uint key) => Of<T>(key);
    internal static string ResolveLaunchText(string key) => Token(key);
    internal static T ResolveLogPrefix<T>(uint key) => Of<T>(key);
    internal static string ResolveLogPrefix(string key) => Token(key);
    internal static T ResolveLogSuffix<T>(uint key) => Of<T>(key);
    internal static string ResolveLogSuffix(string key) => Token(key);
    internal static T ResolvePrefixText<T>(uint key) => Of<T>(key);
    internal static string ResolvePrefixText(string key) => Token(key);
    internal static T ResolveSearchText<T>(uint key) => Of<T>(key);
    internal static string ResolveSearchText(string key) => Token(key);
    internal static T ResolveSeparatorText<T>(uint key) => Of<T>(key);
    internal static string ResolveSeparatorText(string key) => Token(key);
    internal static T ResolveSeparatorTip<T>(uint key) => Of<T>(key);
    internal static string ResolveSeparatorTip(string key) => Token(key);
    internal static T ResolveSnippetText<T>(uint key) => Of<T>(key);
    internal static string ResolveSnippetText(string key) => Token(key);
    internal static T ResolveStateKey<T>(uint key) => Of<T>(key);
    internal static string ResolveStateKey(string key) => Token(key);
    internal static T ResolveSwitchKey<T>(uint key) => Of<T>(key);
    internal static string ResolveSwitchKey(string key) => Token(key);
    internal static T ResolveText<T>(uint key) => Of<T>(key);
    internal static string ResolveText(string key) => Token(key);
    /// <summary>
    /// The pairs from here on work exactly like the ones above; only the method name differs, so
    /// swapping one for another changes no result.
    /// </summary>
    internal static T nie<T>(uint key) => Of<T>(key);
    internal static string nie(string key) => Token(key);
    internal static T nif<T>(uint key) => Of<T>(key);
    internal static string nif(string key) => Token(key);
    internal static T nih<T>(uint key) => Of<T>(key);
    internal static string nih(string key) => Token(key);
    internal static T nii<T>(uint key) => Of<T>(key);
    internal static string nii(string key) => Token(key);
    internal static T nij<T>(uint key) => Of<T>(key);
    internal static string nij(string key) => Token(key);
    internal static T nil<T>(uint key) => Of<T>(key);
    internal static string nil(string key) => Token(key);
    internal static T nin<T>(uint key) => Of<T>(key);
    internal static string nin(string key) => Token(key);
    internal static T nio<T>(uint key) => Of<T>(key);
    internal static string nio(string key) => Token(key);
    internal static T nip<T>(uint key) => Of<T>(key);
    internal static string nip(string key) => Token(key);
    internal static T niq<T>(uint key) => Of<T>(key);
    internal static string niq(string key) => Token(key);
    internal static T nir<T>(uint key) => Of<T>(key);
    internal static string nir(string key) => Token(key);
    internal static T nit<T>(uint key) => Of<T>(key);
    internal static string nit(string key) => Token(key);
    internal static T niu<T>(uint key) => Of<T>(key);
    internal static string niu(string key) => Token(key);
    internal static T niv<T>(uint key) => Of<T>(key);
    internal static string niv(string key) => Token(key);
    internal static T niz<T>(uint key) => Of<T>(key);
    internal static string niz(string key) => Token(key);
    internal static T njd<T>(uint key) => Of<T>(key);
    internal static string njd(string key) => Token(key);
    internal static T njf<T>(uint key) => Of<T>(key);
    internal static string njf(string key) => Token(key);
    internal static T nji<T>(uint key) => Of<T>(key);
    internal static string nji(string key) => Token(key);
    internal static T njj<T>(uint key) => Of<T>(key);
    internal static string njj(string key) => Token(key);
    internal static T njo<T>(uint key) => Of<T>(key);
    internal static string njo(string key) => Token(key);
    internal static T njp<T>(uint key) => Of<T>(key);
    internal static string njp(string key) => Token(key);
    internal static T njq<T>(uint key) => Of<T>(key);
    internal static string njq(string key) => Token(key);
    internal static T njr<T>(uint key) => Of<T>(key);
    internal static string njr(string key) => Token(key);
    internal static T njs<T>(uint key) => Of<T>(key);
    internal static string njs(string key) => Token(key);
    internal static T njv<T>(uint key) => Of<T>(key);
    internal static string njv(string key) => Token(key);
    internal static T njy<T>(uint key) => Of<T>(key);
    internal static string njy(string key) => Token(key);
    internal static T njz<T>(uint key) => Of<T>(key);
    internal static string njz(string key) => Token(key);
    internal static T nka<T>(uint key) => Of<T>(key);
    internal static string nka(string key) => Token(key);
    internal static T nkd<T>(uint key) => Of<T>(key);
    internal static string nkd(string key) => Token(key);
    internal static T nkf<T>(uint key) => Of<T>(key);
    internal static string nkf(string key) => Token(key);
    internal static T nkg<T>(uint key) => Of<T>(key);
    internal static string nkg(string key) => Token(key);
    internal static T nki<T>(uint key) => Of<T>(key);
    internal static string nki(string key) => Token(key);
    internal static T nkk<T>(uint key) => Of<T>(key);
    /// <summary>
    /// Because the key alone decides the result, callers that need different texts must pass
    /// different keys; the same key under two method names gives equal strings.
    /// </summary>
    internal static string nkk(string key) => Token(key);
}

/// <summary>The same table under the name that src/WildBoar/____.cs aliases to Module1.</summary>
internal abstract class Ei3r869IwBhNz7za15RDEiBnrRcI8l2tLwIaR7aJHF0Y6 : Module1 { }

namespace WildBoar
{
    /// <summary>The same table as reached from the WildBoar namespace (src/WildBoar/____.cs aliases the name too).</summary>
    internal abstract class Module1 : global::Module1 { }
}
