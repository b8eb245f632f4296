/*
 * Parses IAM subjects shaped as id-number##id-companyId##hex-hex and checks the given_name claim
 * that ties a token to one company and user. TryGetUserCode decodes the hex part to the user code,
 * which IsIssuedForCompany or CompanyDBFor then compare against given_name. TryGetCompanyId reads
 * the numeric company id from the same pattern.
 */
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;

namespace ValdaVex.Mcp.Auth;

/// <summary>
/// The SAP B1 IAM token identity: a subject of the form <c>id-&lt;number&gt;##id-&lt;companyId&gt;##hex-&lt;hex&gt;</c>,
/// where the hex part is the UTF-8 encoded SAP user code. The <c>given_name</c> claim holds
/// <c>&lt;CompanyDB&gt;_&lt;UserCode&gt;</c> and ties the token to its company.
/// </summary>
public static partial class SapB1IamIdentity
{
    /// <summary>The access-token claim holding <c>&lt;CompanyDB&gt;_&lt;UserCode&gt;</c>.</summary>
    private const string GivenNameClaim = "given_name";

    /// <summary>The IAM subject: numeric id, company id and the hex-encoded user code (two hex digits per byte).</summary>
    [GeneratedRegex("^id-[0-9]+##id-(?<company>[0-9]+)##hex-(?<hex>(?:[0-9a-fA-F]{2})+)$")]
    private static partial Regex IdentityPattern();

    /// <summary>
    /// The SAP company id carried in an IAM subject. False when the value is not an IAM subject.
    /// </summary>
    public static bool TryGetCompanyId(string? preferredUsername, out string companyId)
    {
        companyId = string.Empty;
        if (string.IsNullOrEmpty(preferredUsername))
            return false;
        var match = IdentityPattern().Match(preferredUsername);
        if (!match.Success)
            return false;
        // Only digits are captured; for example, id-7##id-12##hex-41 yields 12.
        companyId = match.Groups["company"].Value;
        return true;
    }

    /// <summary>
    /// The company DB from the <c>given_name</c> claim when it ends with <c>_&lt;UserCode&gt;</c> (ignoring case);
    /// null when the claim is missing or belongs to another user.
    /// </summary>
    public static string? CompanyDBFor(ClaimsPrincipal token, string userCode)
    {
        var givenName = token.FindFirst(GivenNameClaim)?.Value;
        var issuedSuffix = "_" + userCode;
        // The length check keeps the company part non-empty: with user u, a given_name of _u gives
        // null while X_u gives X. The returned prefix keeps the claim's own casing.
        if (givenName is null || givenName.Length <= issuedSuffix.Length
            || !givenName.EndsWith(issuedSuffix, StringComparison.OrdinalIgnoreCase))
            return null;
        return givenName[..^issuedSuffix.Length];
    }

    /// <summary>
    /// Extracts the original SAP user code from an IAM subject/preferred_username. False when the value is not an
    /// IAM subject or decodes to an empty user code.
    /// </summary>
    public static bool TryGetUserCode(string? preferredUsername, out string userCode)
    {
        userCode = string.Empty;
        if (string.IsNullOrEmpty(preferredUsername))
            return false;

        var match = IdentityPattern().Match(preferredUsername);
        if (!match.Success)
            return false;

        // The pattern only admits whole hex pairs, so the conversion never sees an odd length; for
        // example, hex-4142 decodes to AB. Bytes that are not valid UTF-8 become replacement
        // characters rather than throwing.
        userCode = Encoding.UTF8.GetString(Convert.FromHexString(match.Groups["hex"].Value));
        return userCode.Length > 0;
    }

    /// <summary>
    /// Whether the token's <c>given_name</c> claim equals <c>&lt;CompanyDB&gt;_&lt;UserCode&gt;</c> (ignoring case).
    /// </summary>
    public static bool IsIssuedForCompany(ClaimsPrincipal token, string companyDB, string userCode)
    {
        var givenName = token.FindFirst(GivenNameClaim)?.Value;
        // The whole claim must equal the joined string, so underscores inside the company name
        // cannot shift the match, and a missing claim compares unequal.
        return string.Equals(givenName, companyDB + "_" + userCode, StringComparison.OrdinalIgnoreCase);
    }
}
