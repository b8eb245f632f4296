/*
 * Keeps, in one data-protected cookie, a short list of entries (company database, user code, Unix
 * expiry) recording that this browser chose to remember an account, and never a password. Allows,
 * Remember and Forget all go through Read, which turns a missing, undecryptable or unparsable
 * cookie into an empty list. Each call ignores expired entries, and Remember and Forget rewrite
 * the cookie through Write. Entries are compared by Matches: the company database ignores case,
 * the user code must match exactly.
 */
using BeasBusiness.Models.Session;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Options;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ValdaVex.Infrastructure.Authentication;

/// <summary>
/// Mémoire minimale du choix « Mémoriser le compte ».
/// Un cookie navigateur protégé contient la preuve de ce geste, sans aucun
/// mot de passe.
/// </summary>
public sealed class AutoLoginBrowserBinding
{
    public const string CookieName = "BeasAutoLogin";
    internal const int MaxEntries = 10;
    /// <summary>
    /// The protector is isolated by this purpose string, so changing it makes existing cookies fail
    /// to unprotect; Read then returns an empty list and every remembered account is lost.
    /// </summary>
    private const string Purpose = "ValdaVex.AutoLoginBrowserBinding.v1";

    private readonly IDataProtector protector;
    private readonly SessionSettings sessionSettings;
    private readonly IWebHostEnvironment environment;
    private readonly TimeProvider timeProvider;

    public AutoLoginBrowserBinding(
        IDataProtectionProvider dataProtection,
        IOptions<SessionSettings> sessionSettings,
        IWebHostEnvironment environment,
        TimeProvider timeProvider)
    {
        protector = dataProtection.CreateProtector(Purpose);
        this.sessionSettings = sessionSettings.Value;
        this.environment = environment;
        this.timeProvider = timeProvider;
    }

    public bool Allows(HttpContext context, string companyDB, string userCode)
    {
        var now = timeProvider.GetUtcNow().ToUnixTimeSeconds();
        return Read(context).Any(entry =>
            entry.ExpiresAt > now &&
            Matches(entry, companyDB, userCode));
    }

    public void Remember(HttpContext context, string companyDB, string userCode)
    {
        // A SessionExpirationDays of 0 or less still gives one day, for example 0 gives now plus 1
        // day.
        var expiresAt = timeProvider.GetUtcNow().AddDays(Math.Max(1, sessionSettings.SessionExpirationDays));
        var now = timeProvider.GetUtcNow().ToUnixTimeSeconds();
        // Drops expired entries and any older entry for the same account, puts the new entry
        // first, then keeps at most MaxEntries. With ten other valid entries, the last of them is
        // dropped.
        var entries = Read(context)
            .Where(entry => entry.ExpiresAt > now && !Matches(entry, companyDB, userCode))
            .Prepend(new Entry
            {
                CompanyDB = companyDB,
                UserCode = userCode,
                ExpiresAt = expiresAt.ToUnixTimeSeconds()
            })
            .Take(MaxEntries)
            .ToList();
        Write(context, entries);
    }

    /// <summary>
    /// Needs a non-empty list, because Max throws on an empty sequence. Remember always adds an
    /// entry, and Forget deletes the cookie instead of calling this when nothing is left.
    /// </summary>
    private void Write(HttpContext context, List<Entry> entries)
    {
        var protectedPayload = protector.Protect(JsonSerializer.Serialize(entries));
        // The cookie lives as long as its latest entry. Outside development, SameSite None is
        // paired with Secure, since browsers reject SameSite None cookies that are not Secure.
        context.Response.Cookies.Append(CookieName, protectedPayload, new CookieOptions
        {
            HttpOnly = true,
            IsEssential = true,
            Path = "/",
            Expires = DateTimeOffset.FromUnixTimeSeconds(entries.Max(entry => entry.ExpiresAt)),
            Secure = !environment.IsDevelopment(),
            SameSite = environment.IsDevelopment() ? SameSiteMode.Lax : SameSiteMode.None
        });
    }

    public void Forget(HttpContext context, string companyDB, string userCode)
    {
        var now = timeProvider.GetUtcNow().ToUnixTimeSeconds();
        var entries = Read(context)
            .Where(entry => entry.ExpiresAt > now && !Matches(entry, companyDB, userCode))
            .ToList();
        // Nothing valid is left, so the cookie is deleted. Path, Secure and SameSite mirror Write
        // so the delete targets the same cookie.
        if (entries.Count == 0)
        {
            context.Response.Cookies.Delete(CookieName, new CookieOptions
            {
                Path = "/",
                Secure = !environment.IsDevelopment(),
                SameSite = environment.IsDevelopment() ? SameSiteMode.Lax : SameSiteMode.None
            });
            return;
        }
        Write(context, entries);
    }

    /// <summary>
    /// For example, "SBODEMO" matches "sbodemo", but user "Manager" does not match "manager".
    /// </summary>
    private static bool Matches(Entry entry, string companyDB, string userCode)
        => string.Equals(entry.CompanyDB, companyDB, StringComparison.OrdinalIgnoreCase) &&
           string.Equals(entry.UserCode, userCode, StringComparison.Ordinal);

    private List<Entry> Read(HttpContext context)
    {
        if (!context.Request.Cookies.TryGetValue(CookieName, out var payload) ||
            string.IsNullOrEmpty(payload))
        {
            return new List<Entry>();
        }
        try
        {
            // Unprotect throws CryptographicException on a tampered payload or an unknown key, and
            // a JSON literal null deserializes to null; both end as an empty list.
            return JsonSerializer.Deserialize<List<Entry>>(protector.Unprotect(payload)) ?? new List<Entry>();
        }
        catch (Exception ex) when (ex is CryptographicException or JsonException)
        {
            return new List<Entry>();
        }
    }

    private sealed class Entry
    {
        /// <summary>
        /// Short names keep the cookie small. Renaming one makes old cookies lose that value; a
        /// lost "exp" reads as 0, so the entry counts as expired.
        /// </summary>
        [JsonPropertyName("db")]
        public string CompanyDB { get; set; } = string.Empty;
        [JsonPropertyName("usr")]
        public string UserCode { get; set; } = string.Empty;
        [JsonPropertyName("exp")]
        public long ExpiresAt { get; set; }
    }
}
