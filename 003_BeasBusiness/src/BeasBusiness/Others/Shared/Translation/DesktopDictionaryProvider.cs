/*
 * Turns a language id into a lookup function over desktop translation texts stored per language in
 * the tenant database. German and the database's own setup language need no dictionary, so they
 * yield a null translator. Dictionaries are keyed by trimmed, lower-cased source text. They are
 * cached in memory per data source, tenant and language, but only when a cache, a relational
 * database and a tenant id are all present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Others.Tenant;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;

namespace BeasBusiness.Others.Shared.Translation
{
    public sealed class DesktopDictionaryProvider : IDesktopDictionaryProvider
    {
        // 'D' is German, the language the source texts are written in.
        private const string German = "D";

        // A short TTL lets new wording show up without a flush.
        private static readonly TimeSpan CacheDuration = TimeSpan.FromMinutes(30);
        private readonly BeasDbContext db;
        private readonly IMemoryCache cache;

        private readonly TenantProvider tenant;
        /// <summary>
        /// Cache and tenant are optional; without either one, every call reloads the dictionary
        /// from the database.
        /// </summary>
        public DesktopDictionaryProvider(BeasDbContext db, IMemoryCache cache = null, TenantProvider tenant = null)
        {
            this.db = db;
            this.cache = cache;
            this.tenant = tenant;
        }

        public async Task<Func<string, string>> TranslatorAsync(string languageId, CancellationToken ct = default)
        {
            // A null id becomes empty, so a null from the culture map also ends in no translator.
            var language = (languageId ?? "").Trim().ToUpperInvariant();
            if (language.Length == 0 || language == German) return null;

            // The database's own setup language needs no dictionary.
            if (language == await SetupLanguageAsync(ct)) return null;

            var dictionary = await DictionaryAsync(language, ct);
            // A null result tells the caller there is nothing to translate; an empty dictionary is
            // treated the same as German.
            return dictionary.Count == 0 ? null : new DesktopTextTranslator(dictionary).Translate;
        }

        // Uses the language of the current UI culture.
        public Task<Func<string, string>> ForUserInterfaceAsync(CancellationToken ct = default) =>
            TranslatorAsync(DesktopLanguageMap.FromCulture(CultureInfo.CurrentUICulture), ct);

        public async Task<Func<string, string>> WholeTextAsync(string languageId, CancellationToken ct = default)
        {
            // Unlike TranslatorAsync, this skips the German and setup-language shortcuts and
            // always builds a lookup.
            var dictionary = await DictionaryAsync(languageId.Trim().ToUpperInvariant(), ct);
            // The text is lower-cased but not trimmed, while stored keys are trimmed. A hit
            // prefers the user's own wording over the stored target; blank in both, or no hit,
            // gives null.
            return text => dictionary.TryGetValue(text.ToLowerInvariant(), out var entry)
                ? !string.IsNullOrWhiteSpace(entry.UserText) ? entry.UserText
                    : !string.IsNullOrWhiteSpace(entry.Target) ? entry.Target
                    : null
                : null;
        }

        public async Task<string> SetupLanguageAsync(CancellationToken ct = default)
        {
            var value = await db.BeasSysSetup.AsNoTracking()
                .Where(s => s.VariableId == "language" && s.User.Trim() == "")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);
            // With no setup row, or a blank value, the database is taken to be in German.
            return string.IsNullOrWhiteSpace(value) ? German : value.Trim().ToUpperInvariant();
        }

        private async Task<IReadOnlyDictionary<string, DesktopDictionaryEntry>> DictionaryAsync(string language, CancellationToken ct)
        {
            // The database keeps Brazilian Portuguese as PTB.
            var loaded = language == "PTG" ? "PTB" : language;

            // Keyed per tenant: translations live in each tenant's own database.
            var cacheKey = CacheKey(loaded);
            // A cached null is not accepted, so that case reloads as well.
            if (cacheKey is not null && cache is not null
                && cache.TryGetValue(cacheKey, out IReadOnlyDictionary<string, DesktopDictionaryEntry>? cached) && cached is not null)
                return cached;

            // The trim runs in the query, then rows are materialized before being reshaped into
            // tuples.
            var rows = (await db.DesktopTranslations.AsNoTracking()
                .Where(x => x.LanguageId.Trim() == loaded)
                .Select(x => new { x.Source, x.Target, x.UserText })
                .ToListAsync(ct))
                .Select(x => (x.Source, x.Target, x.UserText))
                .ToList();

            var dictionary = new Dictionary<string, DesktopDictionaryEntry>(StringComparer.Ordinal);
            // TryAdd keeps the first row for sources that collide after trim and lower-casing;
            // which row is first depends on the order the database returns.
            foreach (var (source, target, userText) in rows)
                dictionary.TryAdd(source.Trim().ToLowerInvariant(), new DesktopDictionaryEntry(target, userText));

            if (cacheKey is not null && cache is not null)
                cache.Set(cacheKey, (IReadOnlyDictionary<string, DesktopDictionaryEntry>)dictionary, CacheDuration);

            return dictionary;
        }

        internal string CacheKey(string language)
        {
            // The cache is tenant-scoped, so its keys must be too: translations
            // live in each tenant's own database.
            if (!db.Database.IsRelational()) return null;
            // A missing or blank tenant id returns a null key, which disables caching for the
            // call.
            var tenantId = tenant?.GetTenantId()?.Trim() ?? "";
            if (tenantId.Length == 0) return null;
            // The data source is part of the key, so tenants with the same id on different servers
            // never share an entry.
            return $"desktop-dictionary:{db.Database.GetDbConnection().DataSource}:{tenantId}:{language}";
        }
    }
}
