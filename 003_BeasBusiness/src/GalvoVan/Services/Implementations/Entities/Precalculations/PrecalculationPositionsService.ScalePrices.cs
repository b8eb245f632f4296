/*
 * Sets a precalculation header's Price1 to the given sales price and, when the header's schema has
 * NoBestOffers equal to 1, copies the same price into Price2 to Price4. The method does not save
 * the changes itself.
 */
using BeasBusiness.Models;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
{
    public async Task ApplyScalePricesAsync(
        int precalculationId, decimal salesPrice, CancellationToken ct = default)
    {
        var header = await beasContext.Precalculations
            .FirstOrDefaultAsync(x => x.Id == precalculationId, ct);

        // An unknown id returns silently, with no error and no changes.
        if (header == null) return;

        header.Price1 = salesPrice;

        var schema = await PrecalculationSchemaHeader.LoadAsync(beasContext, header.SchemaId, ct);
        // A missing schema (null) or any flag other than 1 leaves Price2 to Price4 as they were.
        if (schema?.NoBestOffers == 1)
        {
            header.Price2 = salesPrice;
            header.Price3 = salesPrice;
            header.Price4 = salesPrice;
        }
    }
}
