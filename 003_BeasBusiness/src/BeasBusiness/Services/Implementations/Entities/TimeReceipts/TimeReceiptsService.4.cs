/*
 * Reads and shapes time receipt scrap and tool data through the shared beasContext, always with
 * AsNoTracking. GetTimeReceiptTimeRegistrationScrapAsync loads scrap headers for a work code,
 * positions for a report number and every view row, indexes headers and view rows into in-memory
 * dictionaries, then walks the dto's scrap lines to build nested header and position results.
 * LoadDefaultsAsync fills a defaults dto in place with a tool list, a default tool code and
 * parallel positions taken from routing tool rows of type "A" or "W". BuildValidatedScrapRowsAsync
 * checks each positive scrap quantity against operation data before mapping it to a row.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Sap.Data.Hana;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts;

public partial class TimeReceiptsService : ITimeReceiptsRepository
{
    /// <summary>
    /// Yields at most one entry per scrap line, and only for lines that match a header, a view row
    /// and at least one position, so the result can be shorter than dto.ScrapLines.
    /// </summary>
    internal async Task<List<TimeReceiptScrapDB>> GetTimeReceiptTimeRegistrationScrapAsync(
    TimeReceiptDto dto,
    int systemNumber,
    CancellationToken ct = default)
    {
        IReadOnlyList<TimeReceiptScrapDto> scrapLines = dto.ScrapLines;

        // Only submitted headers (Submission == 1) for the exact work code doc entry, line, id and
        // version are read.
        var headerRows = await beasContext.TimeReceiptTimeRegistrationScrapHeaders
            .AsNoTracking()
            .Where(x =>
                x.Submission == 1 &&
                x.WorkCodeDocEntry == dto.WorkCodeDocEntry &&
                x.WorkCodeLine == dto.WorkCodeLineNumber &&
                x.WorkCodeId == dto.WorkCodeId &&
                x.WorkCodeVersion == dto.WorkCodeVersion)
            .Select(x => new
            {
                x.Id,
                x.LineId,
                x.ScrapId,
                x.ScrapReportNo
            })
            .ToListAsync(ct);

        // An empty header set returns early, so the position and view queries are never run.
        if (!headerRows.Any())
            return new List<TimeReceiptScrapDB>();

        // Positions are filtered by report number only and are tied to headers later in memory
        // through HeaderId.
        var allPositionRows = await beasContext.TimeReceiptTimeRegistrationScrapPositions
            .AsNoTracking()
            .Where(x => x.Submission == 1 && x.ScrapReportNo == systemNumber)
            .Select(x => new
            {
                x.ToolPositionId,
                x.HeaderId,
                x.SortPosition,
                x.ScrapId,
                x.Type,
                x.ToolCode,
                x.AdditionalInfo,
                x.CostCenter
            })
            .ToListAsync(ct);

        // The view is read without a filter, so the whole table comes into memory.
        var viewRows = await beasContext.TimeReceiptTimeRegistrationScrapViews
            .AsNoTracking()
            .Select(x => new
            {
                x.Id,
                x.LineId,
                x.ScrapReportItemNo,
                x.ScrapReportNo
            })
            .ToListAsync(ct);

        var headerByScrap =
            headerRows
                .GroupBy(x => new { ScrapId = x.ScrapId.Trim(), x.LineId })
                .Select(g => g.First())
                .ToDictionary(
                    x => new { ScrapId = x.ScrapId.Trim(), x.LineId },
                    x => x);

        // Sorting by ScrapReportNo descending makes First pick the highest report per Id and
        // LineId; rows (5, 1, report 3, item 2) and (5, 1, report 7, item 4) give 4, and a null
        // item number gives 0.
        var viewByKey =
            viewRows
                .OrderByDescending(x => x.ScrapReportNo)
                .GroupBy(x => new { x.Id, x.LineId })
                .Select(g => g.First())
                .ToDictionary(
                    x => new { x.Id, x.LineId },
                    x => x.ScrapReportItemNo.GetValueOrDefault());

        var result = new List<TimeReceiptScrapDB>();

        foreach (var scrap in scrapLines)
        {
            // The scrap id is trimmed before lookup, matching the trimmed ScrapId keys of the
            // header rows.
            var scrapKey = new { ScrapId = scrap.ScrapId.Trim(), LineId = scrap.WorkCodeLine };
            // The lookup succeeds only when the anonymous key has the same property names, types
            // and order as the dictionary key, since such keys compare by value.
            if (!headerByScrap.TryGetValue(scrapKey, out var headerMatch))
                continue;

            var headers = new List<TimeReceiptScrapResponseHeaderDto>();

            // The view's item number serves as the sort position that the positions must carry.
            if (viewByKey.TryGetValue(new { Id = headerMatch.Id, LineId = scrapKey.LineId }, out var sortPosition))
            {
                // ScrapId is trimmed on both sides, so padded database values still match the
                // request.
                var positions = allPositionRows
                    .Where(x =>
                        x.HeaderId == headerMatch.Id &&
                        x.ScrapId.Trim() == scrap.ScrapId.Trim() &&
                        x.SortPosition == sortPosition)
                    .Select(x => new TimeReceiptScrapResponsePositionDto
                    {
                        ToolPositionId = (int)x.ToolPositionId,
                        SortPosition = (int)x.SortPosition,
                        ScrapId = x.ScrapId,
                        Type = x.Type,
                        Resource = x.ToolCode,
                        AdditionalText = x.AdditionalInfo,
                        CostCenter = x.CostCenter
                    })
                    .ToList();

                // A header is added only when it has positions, and each scrap line produces at
                // most one header.
                if (positions.Count > 0)
                {
                    headers.Add(new TimeReceiptScrapResponseHeaderDto
                    {
                        ScrapReportNo = headerMatch.ScrapReportNo,
                        Positions = positions
                    });
                }
            }

            // Scrap lines that end with no header are dropped rather than returned empty.
            if (headers.Count > 0)
            {
                result.Add(new TimeReceiptScrapDB
                {
                    LineId = scrapKey.LineId,
                    ScrapId = scrap.ScrapId.Trim(),
                    Headers = headers
                });
            }
        }

        return result;
    }

    public async Task LoadDefaultsAsync(TimeReceiptDefaultsDto defaults, CancellationToken ct)
    {
        // Rows are ordered by SortPosition, and Chooseable is null when no Tool is linked, which
        // later excludes the row from the tool list.
        var toolRows = await beasContext.WorkOrderRoutingTools
            .AsNoTracking()
            .Where(w =>
                w.DocEntry == defaults.DocEntry &&
                w.LineNumber == defaults.LineNumber &&
                w.PosId == defaults.LineNumber2 &&
                (w.ResourceType == "A" || w.ResourceType == "W"))
            .OrderBy(w => w.SortPosition)
            .Select(w => new
            {
                w.ToolPositionId,
                w.ResourceType,
                w.SortPosition,
                w.ToolCode,
                w.AdditionalInfo,
                w.TimeTypeId,
                w.ToolType,
                w.DeterminedTime,
                w.Active,
                Chooseable = w.Tool != null ? w.Tool.Chooseable : null
            })
            .ToListAsync(ct);

        // Tool list uses only "W" rows
        var waitRows = toolRows
            .Where(w =>
                w.ResourceType == "W" &&
                (string.IsNullOrWhiteSpace(w.ToolType) ? "W" : w.ToolType!.Trim()) == "W" &&
                w.DeterminedTime == 1 &&
                w.Chooseable == 1)
            .OrderBy(w => w.ToolCode?.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Display trims the joined text, so code " T1 " with no additional info gives "T1".
        defaults.Tools = waitRows
            .Select(w => new TimeReceiptToolDto
            {
                ToolPositionId = w.ToolPositionId,
                ToolCode = w.ToolCode?.Trim(),
                Display = $"{w.ToolCode?.Trim()} {w.AdditionalInfo}".Trim()
            })
            .ToList();

        // The default is the first active row in case-insensitive code order, or null when no row
        // is active.
        defaults.DefaultToolCode = waitRows
            .FirstOrDefault(w => w.Active == 1)?.ToolCode?.Trim();

        // Parallel positions keep the SortPosition order from the query; sort 20, code "M1" and
        // info "Press" display as "20 (M1) Press".
        defaults.ParallelPositions = toolRows
            .Where(w =>
                w.ResourceType == "A")
            .Select(w => new TimeReceiptParallelPositionDto
            {
                ToolPositionId = w.ToolPositionId,
                Display = $"{w.SortPosition} ({w.ToolCode?.Trim()}) {w.AdditionalInfo}".Trim(),
                ResourceId = w.ToolCode?.Trim(),
                CostElementId = w.TimeTypeId?.Trim()
            })
            .ToList();
    }

    private async Task<List<TimeReceiptScrapDB>?> BuildValidatedScrapRowsAsync(
        int systemNumber, TimeReceiptDto dto, CancellationToken ct)
    {
        // The per-reason quantities are verified against the operation data.
        if (dto.TimeReceiptScrap is null)
        {
            // Null is returned instead of an empty list when the dto carries no scrap collection
            // at all.
            return null;
        }

        string? unit = ProductionUnit.Normalize(dto.ProductionUnit);
        List<TimeReceiptScrapDB> rows = new();

        foreach (TimeReceiptScrapDto scrap in dto.TimeReceiptScrap)
        {
            // Zero and negative quantities are skipped before the unit check, so an invalid unit
            // throws only when some quantity is positive.
            if (scrap.Quantity <= 0)
            {
                continue;
            }

            if (!ProductionUnit.IsValid(unit))
            {
                throw new RenrizaOperationException("A valid production unit (Quantity or Weight) is required when booking scrap quantities.");
            }

            decimal quantity = scrap.Quantity;

            // The quantity is converted only for a unit other than "EA" with a positive factor; 3
            // at factor 12 becomes 36, while a null or zero factor leaves it unchanged.
            if (scrap.QuantityUoM is not (null or "EA") && scrap.UoMFactor is > 0)
            {
                quantity *= scrap.UoMFactor.Value;
            }

            await QuantityCheck.ValidateScrapAsync(beasContext, dto.DocEntry, dto.LineNumber, dto.LineNumber2, systemNumber,
                scrap.ReasonId, quantity, unit!, ct);

            rows.Add(TimeReceiptMapper.ToScrapRow(systemNumber, scrap));
        }

        return rows;
    }
}
