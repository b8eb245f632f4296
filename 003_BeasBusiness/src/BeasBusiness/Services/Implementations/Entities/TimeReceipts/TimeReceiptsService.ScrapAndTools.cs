/*
 * Builds the scrap rows of a time receipt from its DTO, checked against the scrap-reason
 * catalogue, and fills a defaults object with the tool and parallel-position choices for one
 * routing position. GetScrapDbFromDto rejects repeated reasons, unknown reasons and per-line
 * quantities that disagree with the receipt's scrap total, throwing RenrizaOperationException with
 * status 400. LoadToolsAndParallelPositionsAsync runs one query and splits the result in memory by
 * resource type, replacing defaults.Tools and defaults.ParallelPositions.
 */
using BeasBusiness.Mappings.Entities.TimeReceipt;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderOperation;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts;

public partial class TimeReceiptsService : ITimeReceiptsRepository
{
    private async Task<List<TimeReceiptScrapDB>> GetScrapDbFromDto(
        int systemNumber,
        TimeReceiptDto dto,
        CancellationToken ct)
    {
        // A null scrap list counts as empty, and an empty list returns no rows without checking
        // QuantityScrapRUoM.
        IReadOnlyList<TimeReceiptScrapDto> rows = dto.TimeReceiptScrap ?? Array.Empty<TimeReceiptScrapDto>();
        if (rows.Count == 0)
        {
            return new List<TimeReceiptScrapDB>();
        }

        List<string> scrapIds = rows.Select(r => r.ScrapId.Trim()).ToList();
        // Duplicates are found after trimming and ignoring case, so "S1" and " s1" together throw.
        if (scrapIds.Distinct(StringComparer.OrdinalIgnoreCase).Count() != scrapIds.Count)
        {
            throw new RenrizaOperationException(
                "The scrap distribution lists the same scrap reason more than once.", 400);
        }

        // Only the four catalogue columns used by the loop below are read, and tracking is off
        // because nothing here is saved through these rows.
        var catalog = await beasContext.ReasonForScraps.AsNoTracking()
            .Where(r => scrapIds.Contains(r.ScrapId))
            .Select(r => new
            {
                r.ScrapId,
                r.Description,
                r.LockDescription,
                r.CheckQuantity
            })
            .ToListAsync(ct);

        List<TimeReceiptScrapDB> dbs = new List<TimeReceiptScrapDB>();
        decimal confirmedSum = 0m;

        foreach (TimeReceiptScrapDto scrapDto in rows)
        {
            string scrapId = scrapDto.ScrapId.Trim();
            // This match is ordinal and case-sensitive on trimmed IDs, so any row whose trimmed ID
            // is absent from the loaded catalogue throws.
            var reason = catalog.FirstOrDefault(r => r.ScrapId.Trim() == scrapId)
                ?? throw new RenrizaOperationException($"Scrap Id [{scrapId}] not existing.", 400);

            TimeReceiptScrapDB scrapDb = TimeReceiptMapper.FromScrapDtoToDb(systemNumber, scrapDto);
            // The trimmed ID is written back, so the stored ID carries no surrounding spaces.
            scrapDb.ScrapId = scrapId;
            // A locked description always takes the catalogue text; an unlocked reason keeps the
            // text the client sent unless it is blank.
            if (reason.LockDescription == 1 || string.IsNullOrWhiteSpace(scrapDb.ScrapReason))
            {
                scrapDb.ScrapReason = reason.Description;
            }

            // Only reasons flagged CheckQuantity count towards the per-line sum that is compared
            // with the receipt total.
            if (reason.CheckQuantity == 1)
            {
                confirmedSum += scrapDto.Quantity;
            }

            dbs.Add(scrapDb);
        }

        decimal scrapTotal = dto.QuantityScrapRUoM ?? 0m;
        if (confirmedSum == 0m)
        {
            confirmedSum = scrapTotal;
        }

        if (scrapTotal > 0m && confirmedSum != scrapTotal)
        {
            throw new RenrizaOperationException($"Scrap total quantity and scrap quantity by line are not the same. Total = {scrapTotal}, by line = {confirmedSum}.", 400);
        }

        return dbs;
    }

    private async Task LoadToolsAndParallelPositionsAsync(
        TimeReceiptDefaultsDto defaults,
        CancellationToken ct)
    {
        // Only rows of type A or W whose PosId matches LineNumber2 are fetched; the filters below
        // split them by type.
        var candidates =
            await beasContext.WorkOrderRoutingTools.AsNoTracking()
                .Where(w =>
                    w.DocEntry == defaults.DocEntry &&
                    w.LineNumber == defaults.LineNumber &&
                    w.PosId == defaults.LineNumber2 &&
                    (w.ResourceType == ResourceTypeParallel ||
                     w.ResourceType == ResourceTypeTool))
                .OrderBy(w => w.SortPosition)
                .Select(w => new
                {
                    w.ToolPositionId,
                    w.ResourceType,
                    w.SortPosition,
                    w.ToolCode,
                    w.AdditionalInfo,
                    w.TimeTypeId
                })
                .ToListAsync(ct);

        // The outer Trim drops the trailing space when AdditionalInfo is null or empty, so code
        // "T1 " with no info displays as "T1".
        defaults.Tools = candidates
            .Where(w => w.ResourceType == ResourceTypeTool)
            .Select(w => new TimeReceiptToolDto
            {
                ToolPositionId = w.ToolPositionId,
                ToolCode = w.ToolCode?.Trim(),
                Display = $"{w.ToolCode?.Trim()} {w.AdditionalInfo}".Trim()
            })
            .ToList();

        // Both lists keep the SortPosition order of the query, because Where preserves order.
        defaults.ParallelPositions = candidates
            .Where(w => w.ResourceType == ResourceTypeParallel)
            .Select(w => new TimeReceiptParallelPositionDto
            {
                ToolPositionId = w.ToolPositionId,
                Display = $"{w.SortPosition} ({w.ToolCode?.Trim()}) {w.AdditionalInfo}".Trim(),
                ResourceId = w.ToolCode?.Trim(),
                CostElementId = w.TimeTypeId?.Trim()
            })
            .ToList();
    }
}
