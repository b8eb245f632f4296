using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BeasBusiness.Models.Auth;

namespace BeasBusiness.Others.Auth;

// Creates and verifies one-time login tokens signed with a secret shared between the
// issuing system and this host.
public static class AutoLoginTokenVerifier
{
    /// <summary>
    /// Lifetime ceiling measured from now; with the 30-second skew a token may expire up to 330
    /// seconds ahead.
    /// </summary>
    public const int MaxLifetimeSeconds = 300;

    // Payload is "<base64url(json)>.<base64url(hmac-sha256)>", joined by this separator.
    private const char SegmentSeparator = '.';

    // Tolerance for client/server clock drift; accepting tokens a few seconds past their
    // expiry avoids spurious failures on hosts with unsynchronized clocks.
    private const int ClockSkewSeconds = 30;

    public static string Create(string companyDB, string userCode, string nonce, DateTimeOffset expiresAt, string secret)
    {
        var token = new AutoLoginToken
        {
            CompanyDB = companyDB,
            UserCode = userCode,
            Nonce = nonce,
            ExpiresAtUnixSeconds = expiresAt.ToUnixTimeSeconds()
        };

        // UTF-8 bytes keep the JSON contract language-agnostic; other issuers can
        // reproduce the same signed payload without relying on a C# serializer.
        var encodedPayload = ToBase64Url(JsonSerializer.SerializeToUtf8Bytes(token));
        // The signature covers the base64url text, not the raw JSON bytes, so a verifier signs
        // exactly the first segment it receives.
        var signature = Sign(encodedPayload, secret);

        return encodedPayload + SegmentSeparator + signature;
    }

    // Reads the CompanyDB without checking the signature; it is only used to choose the
    // verification secret before the token itself is verified.
    public static string ReadUnverifiedCompanyDB(string rawToken)
    {
        // Shares the format checks of Verify but not the signature check, so the result may be
        // forged.
        var token = ReadPayload(rawToken);
        if (token == null || string.IsNullOrWhiteSpace(token.CompanyDB))
        {
            return null;
        }

        return token.CompanyDB;
    }

    public static AutoLoginTokenVerification Verify(string rawToken, string secret, DateTimeOffset now)
    {
        if (string.IsNullOrWhiteSpace(rawToken) || string.IsNullOrEmpty(secret))
        {
            return AutoLoginTokenVerification.Rejected("Missing token or signing key.");
        }

        var segments = rawToken.Split(SegmentSeparator);
        // Exactly one separator is required; neither base64url nor lowercase hex can contain '.',
        // so extra segments mean a malformed token.
        if (segments.Length != 2)
        {
            return AutoLoginTokenVerification.Rejected("Malformed token.");
        }

        var encodedPayload = segments[0];
        var signature = segments[1];

        // Signature is checked before reading the payload, otherwise forged tokens could
        // make the decoder allocate arbitrary structures and influence control flow.
        if (!SignatureMatches(encodedPayload, signature, secret))
        {
            return AutoLoginTokenVerification.Rejected("Signature mismatch.");
        }

        // Parses the whole raw token again; the split above already guaranteed two segments, so
        // this decodes the signed first segment.
        var payload = ReadPayload(rawToken);

        if (payload == null)
        {
            return AutoLoginTokenVerification.Rejected("Malformed payload.");
        }

        if (string.IsNullOrWhiteSpace(payload.CompanyDB) ||
            string.IsNullOrWhiteSpace(payload.UserCode) ||
            string.IsNullOrWhiteSpace(payload.Nonce))
        {
            return AutoLoginTokenVerification.Rejected("Incomplete payload.");
        }

        var expiresAt = DateTimeOffset.FromUnixTimeSeconds(payload.ExpiresAtUnixSeconds);
        // Expiry is accepted up to 30 seconds late: with now at 12:00:30, a token expiring at
        // 12:00:00 still passes, one at 11:59:59 fails.
        if (expiresAt < now.AddSeconds(-ClockSkewSeconds))
        {
            return AutoLoginTokenVerification.Rejected("Token expired.");
        }

        // Rejecting tokens with an absurd lifetime limits the damage if a token is
        // ever issued with a misconfigured expiry.
        if (expiresAt > now.AddSeconds(MaxLifetimeSeconds + ClockSkewSeconds))
        {
            return AutoLoginTokenVerification.Rejected("Token lifetime exceeds the allowed window.");
        }

        return AutoLoginTokenVerification.Accepted(payload);
    }

    private static bool SignatureMatches(string payload, string signature, string secret)
    {
        var expected = Sign(payload, secret);

        // Constant-time comparison blocks timing attacks aimed at recovering the signature
        // one character at a time.
        var expectedBytes = Encoding.UTF8.GetBytes(expected);
        var providedBytes = Encoding.UTF8.GetBytes(signature);

        // FixedTimeEquals returns false at once for different lengths, so only the content
        // comparison of equal-length inputs is constant-time.
        return CryptographicOperations.FixedTimeEquals(expectedBytes, providedBytes);
    }

    private static string Sign(string payload, string secret)
    {
        var keyBytes = Encoding.UTF8.GetBytes(secret);
        var payloadBytes = Encoding.UTF8.GetBytes(payload);
        var hash = HMACSHA256.HashData(keyBytes, payloadBytes);

        // Lowercase hex of the 32-byte HMAC, 64 characters; the comparison is byte-exact, so an
        // uppercase signature is rejected.
        return Convert.ToHexStringLower(hash);
    }

    private static AutoLoginToken ReadPayload(string rawToken)
    {
        if (string.IsNullOrWhiteSpace(rawToken))
        {
            return null;
        }

        var segments = rawToken.Split(SegmentSeparator);
        if (segments.Length != 2)
        {
            return null;
        }

        var payloadBytes = FromBase64Url(segments[0]);
        if (payloadBytes == null)
        {
            return null;
        }

        try
        {
            // Deserialize returns null for a JSON literal null, which Verify reports as a
            // malformed payload.
            return JsonSerializer.Deserialize<AutoLoginToken>(payloadBytes);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string ToBase64Url(byte[] bytes)
    {
        return Convert.ToBase64String(bytes)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    private static byte[]? FromBase64Url(string value)
    {
        var base64 = value.Replace('-', '+').Replace('_', '/');

        // Base64url drops padding; a length of 4n+1 can never come from whole bytes, so it is
        // rejected instead of padded.
        var remainder = base64.Length % 4;
        switch (remainder)
        {
            case 1:
                return null;
            case 2:
                base64 += "==";
                break;
            case 3:
                base64 += "=";
                break;
        }

        try
        {
            return Convert.FromBase64String(base64);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
