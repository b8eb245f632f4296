namespace BeasBusiness.Others.Auth;

/// <summary>
/// The forms a SAP B1 IAM sign-in takes in a session: the stored credential (the encrypted refresh
/// token with its company id, kept where a password session keeps the encrypted password) and the
/// Service Layer session value (the bearer access token with its company id, kept where a cookie
/// session keeps the B1SESSION id).
/// </summary>
public static class SapB1IamCredential
{
    private const string StoredPrefix = "b1iam:";
    private const string SessionPrefix = "b1iam-bearer:";
    private const char Separator = '\n';

    /// <summary>True when the stored credential is a B1 IAM refresh token rather than a password.</summary>
    public static bool IsStored(string? credential)
        => credential != null && credential.StartsWith(StoredPrefix, StringComparison.Ordinal);

    /// <summary>The stored form of a refresh token and its company id.</summary>
    public static string Store(string refreshToken, string companyId, Func<string, string> encrypt)
        => StoredPrefix + encrypt(companyId + Separator + refreshToken);

    /// <summary>Reads a stored credential back; false when it is not one or cannot be read.</summary>
    public static bool TryRead(string? stored, Func<string, string> decrypt, out string refreshToken, out string companyId)
    {
        refreshToken = string.Empty;
        companyId = string.Empty;
        if (!IsStored(stored))
            return false;
        string plain;
        try
        {
            plain = decrypt(stored!.Substring(StoredPrefix.Length));
        }
        catch (Exception)
        {
            return false;
        }
        int at = plain.IndexOf(Separator);
        if (at <= 0 || at == plain.Length - 1)
            return false;
        companyId = plain.Substring(0, at);
        refreshToken = plain.Substring(at + 1);
        return true;
    }

    /// <summary>The Service Layer session value of a bearer access token for a company.</summary>
    public static string ServiceLayerSession(string companyId, string accessToken)
        => SessionPrefix + companyId + Separator + accessToken;

    /// <summary>Reads a Service Layer session value back; false for a cookie session id.</summary>
    public static bool TryReadServiceLayerSession(string? sapSessionId, out string? companyId, out string? accessToken)
    {
        companyId = null;
        accessToken = null;
        if (sapSessionId == null || !sapSessionId.StartsWith(SessionPrefix, StringComparison.Ordinal))
            return false;
        int at = sapSessionId.IndexOf(Separator, SessionPrefix.Length);
        if (at < 0)
            return false;
        companyId = sapSessionId.Substring(SessionPrefix.Length, at - SessionPrefix.Length);
        accessToken = sapSessionId.Substring(at + 1);
        return true;
    }
}
