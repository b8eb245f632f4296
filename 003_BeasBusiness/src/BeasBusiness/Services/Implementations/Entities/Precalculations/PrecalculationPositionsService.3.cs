using BeasBusiness.Data;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.Resource;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

public partial class PrecalculationPositionsService(BeasContext beasContext) : IPrecalculationPositionsRepository
{
    public async Task<List<PrecalculationBlanketAgreementDto>> GetBlanketAgreementsAsync(int precalculationId, int lineId, CancellationToken ct)
    {
        string itemCode = await beasContext.PrecalculationStructures
            .AsNoTracking()
            .Where(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId && x.LineType == 50)
            .Select(x => x.ItemCode)
            .FirstOrDefaultAsync(ct) ?? string.Empty;
        // Lines without a type-50 item row have no item to price, so no agreements apply.
        if (string.IsNullOrWhiteSpace(itemCode)) return [];

        bool pricingAgreements = await AgreementPricesAsync();
        if (!pricingAgreements) return [];

        List<PrecalculationBlanketAgreementDto> rows = await PricingAgreements(itemCode).ToListAsync(ct);

        // Keeps the first row per customer code, trimmed so padded codes collapse; which row
        // survives follows the order PricingAgreements returns, and null codes group together
        // under the empty key.
        return rows
            .GroupBy(x => (x.CardCode ?? string.Empty).Trim())
            .Select(group => group.First())
            .ToList();
    }

    public async Task<PrecalculationOperationPositionDto?> GetOperationByLineIdAsync(int precalculationId, int lineId, CancellationToken ct)
    {
        PrecalculationStructureDB? row = await beasContext.PrecalculationStructures
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId, ct);
        // Only type-52 lines are operations; a missing row also yields null here because the
        // null-conditional compares null against 52.
        if (row?.LineType != 52) return null;

        PrecalculationOperationPositionDto dto = ToOperationDto(row);
        // Times are reported as all shown only when they are not summed per operation type.
        dto.AllTimesShown = await TimesSummedPerTypeAsync(ct) == false;

        string type = row.OperationType?.Trim() ?? string.Empty;
        var operationType = type.Length == 0 ? null : await beasContext.OperationTypes
            .AsNoTracking()
            .Where(x => x.Code == type)
            .Select(x => new
            {
                x.ExternalId,
                x.Milestone,
                x.WithoutTime
            })
            .FirstOrDefaultAsync(ct);

        if (operationType is not null)
        {
            dto.IsExternal = operationType.ExternalId.GetValueOrDefault() != 0;
            dto.IsMilestone = operationType.Milestone.GetValueOrDefault() != 0;
            // WithoutTime must equal exactly 1, while the other flags accept any non-zero value.
            dto.WithoutTime = operationType.WithoutTime == 1;
        }
        else
        {
            string? resource = row.ResourceCode?.Trim();
            if (resource is { Length: > 0 })
            {
                dto.IsExternal = await beasContext.Resources
                    .AsNoTracking()
                    .AnyAsync(x => x.Code == resource && x.Outsourcing == "J", ct);
            }
        }

        return dto;
    }
}
