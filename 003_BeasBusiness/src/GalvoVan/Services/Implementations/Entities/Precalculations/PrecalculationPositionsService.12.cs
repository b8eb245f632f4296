/*
 * Two update paths for a precalculation line, found by precalculation id and line id. Each checks
 * the incoming data, copies the position fields and trimmed text onto the tracked entity, stamps
 * the save, then saves and recalculates the whole precalculation before reading the line back. The
 * general update copies cost fields only for cost lines, while the cost update rejects any other
 * line type.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
    public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
    {
    /// <summary>
    /// Updates the general part of a position and recalculates.
    /// </summary>
    /// <inheritdoc/>
    public async Task<PrecalculationPositionDto?> UpdateAsync(
        int precalculationId, int lineId, PrecalculationPositionDto dto, string? currentUser = null, CancellationToken ct = default)
    {
        // A missing line throws instead of returning null, so a null result can only come from the
        // final read.
        var line = await beasContext.PrecalculationStructures
            .FirstOrDefaultAsync(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId, ct)
            ?? throw new KeyNotFoundException($"Line {lineId} of precalculation {precalculationId} not found.");

        // Validation runs before any field is copied, so a rejected request leaves the tracked
        // line unchanged.
        Validate(dto, line.LineType);
        ApplyPosition(dto, line);
        line.PositionText = dto.PositionText.Trim();
        await StampChildSaveAsync(line, dto.Revision, currentUser, ct);

        if (IsCostLine(line.LineType))
        {
            ApplyCost(dto, line);
        }

        await SaveAndCalculateAsync(precalculationId, ct);

        // The line is read again so the returned values reflect the recalculation.
        return await GetAsync(precalculationId, lineId, ct);
    }

    /// <inheritdoc/>
    public async Task<PrecalculationCostPositionDto?> UpdateCostAsync(
        int precalculationId,
        int lineId,
        PrecalculationCostPositionDto dto,
        string? currentUser = null,
        CancellationToken ct = default)
    {
        var line = await beasContext.PrecalculationStructures
            .FirstOrDefaultAsync(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId, ct)
            ?? throw new KeyNotFoundException($"Line {lineId} of precalculation {precalculationId} not found.");

        // Unlike the general update, non-cost lines are refused here rather than silently skipped.
        if (!IsCostLine(line.LineType))
        {
            throw new ValidationException("Only overhead and surcharge lines can be edited here.");
        }

        ValidateCost(dto, line.LineType!.Value);
        ApplyPosition(dto, line);
        line.PositionText = dto.PositionText.Trim();
        await StampChildSaveAsync(line, dto.Revision, currentUser, ct);
        ApplyCost(dto, line);

        // Only line type 210 passes on the entered sales price, and a missing price is sent as 0.
        if (line.LineType == 210)
        {
            await ApplyEnteredSalesPriceAsync(precalculationId, dto.SalesPrice ?? 0, ct);
        }

        // Saving and recalculating comes last, so the recalculation sees every change made above.
        await SaveAndCalculateAsync(precalculationId, ct);

        return await GetCostAsync(precalculationId, lineId, ct);
    }
    }
}
