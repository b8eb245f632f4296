/*
 * Builds the list of short variants offered for an item, read from the item's raw definition text.
 * A blank item code, a system variant setting other than 'J', or an item whose definitions yield
 * no codes all fall back to the catalogue from Get(). When that catalogue is also empty, the
 * letters A to Z are offered, so callers never get an empty list.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Services.Repositories;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ShortVariants
{
    public partial class ShortVariantsService : Repositories.Entities.IShortVariantsRepository
    {
        private readonly BeasDbContext beasContext;

        public ShortVariantsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        // Text list of the item's variants.
        // If variants are not enabled (artikel_variante setting <> 'J'), the article has no
        // variants: the lookup must still serve the alphabet rather than a permanent empty.
        public async Task<List<ShortVariantDto>> GetForItemAsync(string itemCode, CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(itemCode))
                return await CatalogueOrAlphabetAsync(ct);

            // Reads the system-wide row, the one whose trimmed user is empty. A missing row gives
            // null, which fails the 'J' test below.
            var enabled = await beasContext.BeasSysSetup.AsNoTracking()
                .Where(s => s.VariableId.Trim() == "artikel_variante" && s.User.Trim() == "")
                .Select(s => s.Value).FirstOrDefaultAsync(ct);
            if (!string.Equals(enabled?.Trim(), "J", StringComparison.OrdinalIgnoreCase))
                return await CatalogueOrAlphabetAsync(ct);

            // An unknown item code also gives null definitions, which parse to an empty list and
            // so fall back to the catalogue.
            var definitions = await beasContext.Items.AsNoTracking()
                .Where(i => i.ItemCode == itemCode)
                .Select(i => i.ShortVariantDefinitionsRaw).FirstOrDefaultAsync(ct);

            var parsed = ParseDefinitions(definitions);
            return parsed.Count > 0 ? parsed : await CatalogueOrAlphabetAsync(ct);
        }

        private async Task<List<ShortVariantDto>> CatalogueOrAlphabetAsync(CancellationToken ct)
        {
            var catalogue = await Get().ToListAsync(ct);
            return catalogue.Count > 0 ? catalogue : AlphabetSeed();
        }

        /// <summary>
        /// Range starts at the code of 'A' and yields 26 values, each cast back to a char, giving
        /// the codes 'A' through 'Z' with no description.
        /// </summary>
        private static List<ShortVariantDto> AlphabetSeed() =>
            Enumerable.Range('A', 26).Select(c => new ShortVariantDto
            {
                Code = ((char)c).ToString(),
                Description = null
            }).ToList();

        // "Rot=S,Rot=M,Gelb=S" → unique codes (the last '=' separates the display text
        // from the shortvariant code).
        private static List<ShortVariantDto> ParseDefinitions(string? definitions)
        {
            var list = new List<ShortVariantDto>();
            if (string.IsNullOrWhiteSpace(definitions))
                return list;

            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var raw in definitions.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                // For example, 'Dunkel=Rot=S' gives description 'Dunkel=Rot' and code 'S'. An
                // entry with no '=' uses its whole text as both code and description.
                var eq = raw.LastIndexOf('=');
                var code = (eq >= 0 ? raw[(eq + 1)..] : raw).Trim();
                var desc = (eq >= 0 ? raw[..eq] : raw).Trim();

                // Entries with an empty code, such as 'Rot=', are skipped. Duplicates are matched
                // ignoring case and the first one wins, so 'Rot=S,Gelb=s' yields only S with
                // description 'Rot'.
                if (code.Length == 0 || !seen.Add(code))
                        continue;

                list.Add(new ShortVariantDto { Code = code, Description = desc });
            }
            return list;
        }
    }
}
