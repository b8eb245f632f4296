using BeasBusiness.Models;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
{
    /// <summary>
    /// Only changes the tracked header entity; nothing is saved here, so the caller must save the
    /// context for the prices to persist.
    /// </summary>
    public async Task ApplyScalePricesAsync(
        int precalculationId, decimal salesPrice, CancellationToken ct = default)
    {
        var header = await beasContext.Precalculations
            .FirstOrDefaultAsync(x => x.Id == precalculationId, ct);

        // An unknown estimate id is ignored silently rather than reported.
        if (header == null) return;

        header.Price1 = salesPrice;

        // Price2–Price4 are overwritten only when the schema loads and its NoBestOffers is 1; a
        // missing schema leaves them as they were, so the header can then hold differing break
        // prices.
        var schema = await PrecalculationSchemaHeader.LoadAsync(beasContext, header.SchemaId, ct);
        if (schema?.NoBestOffers == 1)
        {
            header.Price2 = salesPrice;
            header.Price3 = salesPrice;
            header.Price4 = salesPrice;
        }
    }

    public async Task<PrecalculationPositionDto?> GetByLineIdAsync(
        int precalculationId,
        int lineId,
        CancellationToken ct = default)
    {
        var line = await beasContext.PrecalculationStructures
            .AsNoTracking()
            .FirstOrDefaultAsync(
                x => x.PrecalculationId == precalculationId &&
                     x.BuchnrId == lineId,
                ct);

        // Only item and operation lines are returned; any other line type yields null, as a
        // missing line does.
        if (line == null ||
            (line.LineType != (short)LineType.Item &&
             line.LineType != (short)LineType.Operation))
        {
            return null;
        }

        var header = await beasContext.Precalculations
            .AsNoTracking()
            .Where(x => x.Id == precalculationId)
            .Select(x => new
            {
                x.ActualPrice,
                x.Quantity1,
                x.Quantity2,
                x.Quantity3,
                x.Quantity4
            })
            .FirstOrDefaultAsync(ct);

        var result = ToDto(line);
        // A missing header reads as unlocked, and its quantities reach the price breaks as null.
        result.PricesLocked = header?.ActualPrice == 1;

        await FillMasterDataNamesAsync(result, ct);
        
        result.RoutingPositions = await GetRoutingPositionsAsync(line, ct);
        result.ScaleSteps = PrecalculationScaleStepDto.FromLine(line,
        [
            header?.Quantity1, header?.Quantity2,
            header?.Quantity3, header?.Quantity4
        ],
        [
            line.ScaleSalesPrice1, line.ScaleSalesPrice2,
            line.ScaleSalesPrice3, line.ScaleSalesPrice4
        ]);

        return result;
    }
}
