/*
 * Sends a password change for a token and machine id as a JSON POST and turns the HTTP outcome
 * into an AuthResult instead of throwing. A 200 is success. A body that fails the non-JSON check
 * becomes a network error. 401 and 400 use the server's message or a fixed fallback, other codes
 * go to the shared error parser, and any exception becomes a network error.
 */
using System;
using System.Collections.Generic;
using WildBoar;

/// <summary>
/// 인증 서비스 — POST /api/v1/auth/* 호출.
/// </summary>
public static partial class AuthClient2
{
    // ── ChangePassword ────────────────────────────────────────
    public static async System.Threading.Tasks.Task<AuthResult> ChangePasswordAsync(
        string serverUrl, string token, string machineId, string oldPassword, string newPassword)
    {
        try
        {
            // Null arguments become empty strings, so all four keys are always sent.
            var body = new Dictionary<string, object> {
                ["token"]       = token       ?? string.Empty,
                ["machineId"]   = machineId   ?? string.Empty,
                ["oldPassword"] = oldPassword ?? string.Empty,
                ["newPassword"] = newPassword ?? string.Empty,
            };
            using (var resp = await PostJsonAsync(serverUrl, "/api/v1/auth/changePassword", body)
                .ConfigureAwait(false))
            {
                // A 200 returns before the body is read, so its content is ignored.
                if (resp.StatusCode == System.Net.HttpStatusCode.OK) return AuthResult.Ok();
                var raw = await ReadContentAsync(resp).ConfigureAwait(false);
                // This runs before the 401 and 400 branches, so a body this check rejects never
                // reaches message extraction.
                if (IsNonJsonResponse(resp, raw))
                    return AuthResult.Fail(AuthStatus.NetworkError, "서버 응답 형식이 올바르지 않습니다.");
                if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    var msg = ExtractErrorMessage(raw);
                    return AuthResult.Fail(AuthStatus.InvalidCredentials,
                        string.IsNullOrEmpty(msg) ? "현재 비밀번호가 올바르지 않습니다." : msg);
                }
                // A 400 maps to ServerError, not InvalidCredentials.
                if (resp.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    var msg = ExtractErrorMessage(raw);
                    return AuthResult.Fail(AuthStatus.ServerError,
                        string.IsNullOrEmpty(msg) ? "비밀번호 변경 요청이 거부되었습니다." : msg);
                }
                return ParseErrorToResult((int)resp.StatusCode, raw);
            }
        }
        catch (Exception ex)
        {
            // This catches failures from the request and from reading alike, and only the
            // exception message reaches the caller.
            return AuthResult.Fail(AuthStatus.NetworkError, "네트워크 오류: " + ex.Message);
        }
    }
}
