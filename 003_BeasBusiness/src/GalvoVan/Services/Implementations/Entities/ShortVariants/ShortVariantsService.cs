/*
 * Chooses which short-variant codes a precalculation or an item may use, falling back step by
 * step. The first source is the item's own comma-separated definition list, then the full
 * catalogue returned by Get, then a fixed A-to-Z seed. Each fallback is used only when the
 * previous source yields no entries. A company-wide BeasSysSetup value decides whether the item
 * list is consulted, and the two public entry points read that value differently.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Mappings.Entities.ShortVariant;
using BeasBusiness.Others.Exceptions;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ShortVariants
{
    /// <summary>
    /// Service class for ShortVariants Middleware-related operations
    /// </summary>
    public partial class ShortVariantsService : IShortVariantsRepository
    {
        public IQueryable<global::BeasBusiness.Models.ShortVariant.ShortVariantDto> Get() => beasContext.ShortVariants.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.ShortVariant.ShortVariantMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;
        public ShortVariantsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <inheritdoc/>
        public async Task<List<ShortVariantDto>> GetForPrecalculationAsync(
            int precalculationId, CancellationToken ct = default)
        {
            // Only ItemCode is projected, so a null result means the header is missing, while a
            // blank ItemCode means the header exists without an item.
            var itemCode = await beasContext.Precalculations.AsNoTracking()
                .Where(x => x.Id == precalculationId)
                .Select(x => new { x.ItemCode })
                .FirstOrDefaultAsync(ct);

            if (itemCode == null) return null;                      // precalc not found
            if (string.IsNullOrWhiteSpace(itemCode.ItemCode))       // no item on this header
                return await CatalogueOrAlphabetAsync(ct);

            // Here any value other than N enables the item list, including a missing setting
            // (null); GetForItemAsync instead requires exactly J.
            string? setting = await VariantsPerItemSettingAsync(ct);
            // item-list (J) unless the global setting explicitly disables it
            if (!string.Equals(setting, "N", StringComparison.OrdinalIgnoreCase))
                return await ItemListOrCatalogueAsync(itemCode.ItemCode, ct);
            return await CatalogueOrAlphabetAsync(ct);
        }

        /// <inheritdoc/>
        public async Task<List<ShortVariantDto>> GetForItemAsync(string itemCode, CancellationToken ct = default)
        {
            // no item known → the peripherie-catalogue behaviour (full catalogue → alphabet)
            if (string.IsNullOrWhiteSpace(itemCode))
                return await CatalogueOrAlphabetAsync(ct);

            // the global items-per-Kurzzeichen override only applies while the item-list is enabled
            string? setting = await VariantsPerItemSettingAsync(ct);
            // Only J, in any case, enables the list; N, any other value or a missing row falls
            // back to the catalogue.
            bool itemListEnabled = string.Equals(setting, "J", StringComparison.OrdinalIgnoreCase);
            if (!itemListEnabled)
                return await CatalogueOrAlphabetAsync(ct);

            // item-list: the item's own list → else catalogue → else alphabet
            return await ItemListOrCatalogueAsync(itemCode, ct);
        }

        /// <summary>The global "all Kurzzeichen allowed" setting (artikel_variante, '' = own).</summary>
        private async Task<string?> VariantsPerItemSettingAsync(CancellationToken ct)
        {
            // Both columns are trimmed inside the query, so padded stored values still match. The
            // row with a blank User is read, and the result is its trimmed value, or null when no
            // row exists.
            var artSetup = await beasContext.BeasSysSetup.AsNoTracking()
                .Where(s => s.VariableId.Trim() == "artikel_variante"
                         && s.User.Trim() == "")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);
            return artSetup?.Trim();
        }

        /// <summary>The item's own list → else the catalogue → else the alphabet seed.</summary>
        private async Task<List<ShortVariantDto>> ItemListOrCatalogueAsync(string itemCode, CancellationToken ct)
        {
            // An unknown item code gives null definitions, and ParseDefinitions turns that into an
            // empty list, so the catalogue fallback applies.
            string? defs = await beasContext.Items.AsNoTracking()
                .Where(i => i.ItemCode == itemCode)
                .Select(i => i.ShortVariantDefinitionsRaw)
                .FirstOrDefaultAsync(ct);
            var list = ParseDefinitions(defs);
            return list.Count > 0 ? list : await CatalogueOrAlphabetAsync(ct);
        }

        private async Task<List<ShortVariantDto>> CatalogueOrAlphabetAsync(CancellationToken ct)
        {
            // Materializes the whole catalogue; when it is empty, the 26 letters are returned
            // instead.
            var list = await Get().ToListAsync(ct);
            return list.Count > 0 ? list : AlphabetSeed();
        }

        /// <summary>
        /// Enumerable.Range starting at 'A' with a count of 26 yields exactly "A" through "Z", each
        /// with a null description.
        /// </summary>
        private static List<ShortVariantDto> AlphabetSeed() =>
            Enumerable.Range('A', 26)
                .Select(c => new ShortVariantDto { Code = ((char)c).ToString(), Description = null })
                .ToList();

        /// <summary>
        /// Parses the comma-separated <c>shortvrntdefine</c> list ("&lt;text&gt;=&lt;code&gt;, …") into
        /// distinct codes in order of first appearance; the text is kept as the description.
        /// </summary>
        private static List<ShortVariantDto> ParseDefinitions(string? definitions)
        {
            var result = new List<ShortVariantDto>();
            if (string.IsNullOrWhiteSpace(definitions)) return result;

            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Blank entries are dropped and each entry is trimmed. For example, "Red=R, Blue=B,
            // red=r, ,X" gives R (Red) and B (Blue), skips r as a case-insensitive duplicate, and
            // gives X with description X.
            foreach (var raw in definitions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                // The last '=' separates text from code, so "a=b=c" yields code c with text a=b;
                // an entry without '=' serves as both code and text.
                int eq = raw.LastIndexOf('=');
                string code = (eq >= 0 ? raw[(eq + 1)..] : raw).Trim();
                string text = (eq >= 0 ? raw[..eq] : raw).Trim();
                // An entry ending in '=' has an empty code and is skipped; HashSet.Add returns
                // false for a repeat, so only the first occurrence is kept.
                if (code.Length == 0 || !seen.Add(code)) continue;
                result.Add(new ShortVariantDto { Code = code, Description = text });
            }
            return result;
        }
    }
}
