using System;

/// <summary>
/// What a sign-in leaves behind: the token and its expiry dates, the user and the server that
/// issued it.
/// </summary>
public sealed class AuthSessionData
{
    public string Token;
    public DateTime ExpiresAtUtc;
    public DateTime? AccountExpiresAtUtc;
    public DateTime? CadExpiresAtUtc;
    public DateTime LastVerifyUtc;
    public string Username;
    public string ServerUrl;
}
