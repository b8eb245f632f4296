namespace BeasBusiness.Others.Auth;

/// <summary>
/// The two values a SAP B1 IAM session keeps in place of a password:
/// <list type="bullet">
///   <item>the stored credential (the session's EncryptedPassword column):
///         <c>b1iam:&lt;companyId&gt;:&lt;encrypted refresh token&gt;</c>;</item>
///   <item>the Service Layer session (the session's SAP session id):
///         <c>b1iam-bearer:&lt;companyId&gt;:&lt;access token&gt;</c>, sent as a Bearer token with the
///         <c>x-b1-companyID</c> header instead of the B1SESSION cookie.</item>
/// </list>
/// The IAM company id is numeric, so the first ':' after the prefix ends it.
/// </summary>
public static class SapB1IamCredential
{
    private const string StoredPrefix = "b1iam:";
    private const string BearerPrefix = "b1iam-bearer:";

    /// <summary>True when the stored value is an IAM credential rather than an encrypted SAP password.</summary>
    public static bool IsStored(string? storedCredential) =>
        storedCredential != null && storedCredential.StartsWith(StoredPrefix, StringComparison.Ordinal);

    public static string Store(string refreshToken, string companyId, Func<string, string> encrypt) =>
        StoredPrefix + companyId + ":" + encrypt(refreshToken);

    /// <summary>Reads a stored credential; false when it is not one or cannot be decrypted.</summary>
    public static bool TryRead(string? storedCredential, Func<string, string> decrypt, out string refreshToken, out string companyId)
    {
        refreshToken = string.Empty;
        companyId = string.Empty;
        if (!TrySplit(storedCredential, StoredPrefix, out var company, out var encrypted))
            return false;
        try
        {
            refreshToken = decrypt(encrypted);
        }
        catch (Exception)
        {
            return false;
        }
        companyId = company;
        return !string.IsNullOrEmpty(refreshToken);
    }

    public static string ServiceLayerSession(string companyId, string accessToken) =>
        BearerPrefix + companyId + ":" + accessToken;

    /// <summary>Reads a Service Layer session made by <see cref="ServiceLayerSession"/>; false for a cookie session.</summary>
    public static bool TryReadServiceLayerSession(string? sapSessionId, out string? companyId, out string? accessToken)
    {
        var ok = TrySplit(sapSessionId, BearerPrefix, out var company, out var token);
        companyId = ok ? company : null;
        accessToken = ok ? token : null;
        return ok;
    }

    private static bool TrySplit(string? value, string prefix, out string companyId, out string rest)
    {
        companyId = rest = string.Empty;
        if (value == null || !value.StartsWith(prefix, StringComparison.Ordinal))
            return false;
        var separator = value.IndexOf(':', prefix.Length);
        if (separator <= prefix.Length || separator == value.Length - 1)
            return false;
        companyId = value[prefix.Length..separator];
        rest = value[(separator + 1)..];
        return true;
    }
}
