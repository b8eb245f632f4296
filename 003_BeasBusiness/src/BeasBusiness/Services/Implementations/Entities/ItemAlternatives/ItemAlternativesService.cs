using BeasBusiness.Data;
using BeasBusiness.Models.ItemAlternative;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ItemAlternatives
{
    /// <summary>
    /// Alternative items (OALI) with the alternative's description and unit from the item master.
    /// </summary>
    public class ItemAlternativesService : IItemAlternativesRepository
    {
        private readonly BeasDbContext beasContext;

        public ItemAlternativesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Read outside a scenario: ScenarioId stays 0 and Inventory/Balance stay null, as no
        /// target warehouse scopes the stock.
        /// </summary>
        public IQueryable<ItemAlternativeDto> Get() =>
            from a in beasContext.ItemAlternatives.AsNoTracking()
            join i in beasContext.Items.AsNoTracking() on a.AltItem equals i.ItemCode into items
            from i in items.DefaultIfEmpty()
            select new ItemAlternativeDto
            {
                ScenarioId = 0,
                OrigItem = a.OrigItem,
                AltItem = a.AltItem,
                Description = i != null ? i.ItemName : null,
                Uom = i != null ? i.InventoryUoMCode : null,
                Match = a.Match,
                Remarks = a.Remarks
            };
    }
}
