/*
 * Returns one page of material requirement lines for a single document entry, applying the grid's
 * filter and sort, then shaping each line into a transfer object.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.MaterialRequirementsHeader;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
    public partial class CockpitService
    {
        public async Task<List<MaterialRequirementsDto>> GetMaterialRequirementsAsync(int docEntry, GridQuery gridQuery)
        {
            // The filter and sort are mapped through MaterialRequirementsGridMap before paging, so
            // the page is cut from the already narrowed and ordered set.
            var query = beasContext.MaterialRequirementsLines
                .AsNoTracking()                
                .Where(l => l.DocEntry == docEntry)                
                .BuildFilter(gridQuery.Filter, MaterialRequirementsGridMap)
                .BuildSort(gridQuery.Sort, MaterialRequirementsGridMap);

            // Deterministic default when the client did not request a sort
            if (gridQuery.Sort == null || gridQuery.Sort.Count == 0)
                query = query.OrderBy(l => l.DocEntry).ThenBy(l => l.LineNum);

            // Pages are one-based: page 1 with MaxToShow 20 skips 0 rows, and page 3 skips 40.
            var skip = (gridQuery.Page - 1) * gridQuery.MaxToShow;

            var page = query
                .Skip(skip)
                .Take(gridQuery.MaxToShow);

            // Null item codes become empty strings and null balances become zero, so those two
            // fields are never null in the result.
            var items = await page
                .Select(l => new MaterialRequirementsDto
                {
                    ItemCode          = l.ItemCode ?? string.Empty,
                    ItemName          = l.ItemName,
                    Balance           = l.Balance ?? 0m,
                    UnitOfMeasure     = l.Unit,
                    WarehouseId       = l.WhsCode, // for now expose warehouse code as identifier
                    Version           = l.Version
                })
                .ToListAsync();

            return items;
        }
    }
}
