/*
 * Finds which requested item codes have at least one item parameter row, in one untracked query.
 */
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.OData.UriParser;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemParameters
{
    public class ItemParametersService(BeasDbContext beasContext) : IItemParametersRepository
    {
        private readonly BeasDbContext beasContext = beasContext;

        public async Task<HashSet<string>> GetItemCodesWithParametersAsync(IReadOnlyCollection<string> itemCodes)
        {
            // Null or empty input returns an empty set without touching the database.
            if (itemCodes == null || itemCodes.Count == 0)
            {
                return [];
            }

            // For codes A, B, C where only A has two parameter rows, Distinct yields {A}.
            return new HashSet<string>(await beasContext.ItemParameters
                .AsNoTracking()
                .Where(p => itemCodes.Contains(p.ItemCode))
                .Select(p => p.ItemCode)
                .Distinct()
                .ToListAsync());
        }
    }
}
