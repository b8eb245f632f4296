/*
 * Fills a TimeReceiptDefaultsDto with defaults taken from resource data and company setup values.
 * One helper copies the determined-time flag, the pause, and the pause and idle cost centers from
 * the resource and its group. Another decides which quantities are prefilled or locked, and a
 * third builds the selectable tools and the parallel resources. All three write into the same
 * defaults object, and the quantity helper reads defaults.Final, so Final has to be set before
 * that helper runs.
 */
using System.Data.Common;
using BeasBusiness.Data;
using BeasBusiness.Models.ReportsCommon;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Printing;
using BeasBusiness.Mappings.Entities.TimeReceipt;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts
{
    /// <summary>
    /// Service class for TimeReceipts-related operations
    /// </summary>
    public partial class TimeReceiptsService : ITimeReceiptsRepository
    {
        private async Task ApplyResourceDefaultsAsync(
            TimeReceiptDefaultsDto defaults,
            string resourceId,
            CancellationToken ct)
        {
            // Only the stored ResId is trimmed before comparing; an unknown resource leaves the
            // defaults unchanged.
            var resource = await beasContext.BeasResources
                .AsNoTracking()
                .FirstOrDefaultAsync(r => r.ResId.Trim() == resourceId, ct);

            if (resource is null)
            {
                return;
            }

            defaults.DetermineTimeFlag = resource.DeterminedTime ?? "";

            decimal pauseMinutes = resource.Pause ?? 0;
            // The value is written without trailing zeros, so 10 gives "10" and 7.50 gives "7.5";
            // a zero, negative or missing pause gives "".
            defaults.Pause = pauseMinutes > 0 ? pauseMinutes.ToString("0.##", CultureInfo.InvariantCulture) : "";

            string groupId = resource.ResGroupId?.Trim() ?? "";
            if (groupId.Length == 0)
            {
                return;
            }

            var group = await beasContext.BeasResourceGroups
                .AsNoTracking()
                .FirstOrDefaultAsync(g => g.ResGroupId.Trim() == groupId, ct);

            // When the group row is not found, both cost centers become empty strings.
            defaults.PauseCostCenter = group?.PauseStation?.Trim() ?? "";
            defaults.IdleCostCenter = group?.IdleStation?.Trim() ?? "";
        }

        private async Task ApplyQuantityDefaultsAsync(
            TimeReceiptDefaultsDto defaults,
            decimal? quantityPlanned,
            CancellationToken ct)
        {
            // A missing fert_rme value counts as N. When the setting is on, both quantities are
            // locked, the planned quantity goes into the RUoM field, and the remaining settings
            // are not read.
            string rUoM = await ReadCompanySetupAsync("fert_rme", ct) ?? "N";
            if (IsYes(rUoM))
            {
                defaults.LockGoodQuantity = true;
                defaults.LockScrapQuantity = true;
                defaults.PrefilledGoodQuantityRUoM = quantityPlanned ?? 0;
                return;
            }

            bool goodPartNoScrap = IsYes(
                await ReadCompanySetupAsync("fert_guteerstorgaben", ct) ?? "N");

            if (goodPartNoScrap)
            {
                defaults.PrefilledScrapQuantity = 0;
                defaults.LockScrapQuantity = true;
            }

            // The planned good quantity is only prefilled when the setting is
            // switched on.
            bool prefillGoodQuantity = IsYes(
                await ReadCompanySetupAsync("fert_wzmengegutvorbelegung", ct) ?? "N");

            // The setting and a final receipt are both required; otherwise PrefilledGoodQuantity
            // keeps its current value.
            if (prefillGoodQuantity && IsYes(defaults.Final))
            {
                defaults.PrefilledGoodQuantity = quantityPlanned ?? 0;
            }
        }

        private async Task ApplyToolAndParallelDefaultsAsync(
            TimeReceiptDefaultsDto defaults,
            CancellationToken ct)
        {
            defaults.ReferenceResource =
                await ReadCompanySetupAsync("fert_wzreferenzressource", ct) ?? "";

            // All resource positions are loaded in one query, ordered by SortPosition, and both
            // lists below are filtered from them in memory.
            var positions = await beasContext.BeasResourcePositions
                .AsNoTracking()
                .OrderBy(w => w.SortPosition)
                .Select(w => new
                {
                    w.ToolPositionId,
                    w.ResourceType,
                    w.SortPosition,
                    w.ToolType,
                    w.ToolCode,
                    w.AdditionalInfo,
                    w.TimeTypeId,
                    w.DeterminedTime,
                    w.Chooseable,
                    w.Active
                })
                .ToListAsync(ct);

            // A tool must have resource type W, a tool type of W or blank (blank counts as W), and
            // both DeterminedTime and Chooseable equal to 1. When ToolCode is null, Display is
            // just the AdditionalInfo once the result is trimmed.
            List<TimeReceiptToolDto> tools = positions
                .Where(w => w.ResourceType == "W"
                            && (string.IsNullOrWhiteSpace(w.ToolType) ? "W" : w.ToolType.Trim()) == "W"
                            && w.DeterminedTime == 1
                            && w.Chooseable == 1)
                .Select(w => new TimeReceiptToolDto
                {
                    ToolPositionId = w.ToolPositionId,
                    ToolCode = w.ToolCode?.Trim(),
                    Display = (w.ToolCode?.Trim() + " " + w.AdditionalInfo).Trim()
                })
                .ToList();

            // Inserts an empty entry at index 0, so the list opens with a blank choice ahead of
            // the real tools.
            tools.Insert(0, new TimeReceiptToolDto());
            defaults.Tools = tools;

            // Parallel resources are the active positions of type A, kept in SortPosition order;
            // for example, position 10 with code " M1 " and info Press displays as "10 (M1)
            // Press".
            defaults.ParallelResources = positions
                .Where(w => w.Active == 1)
                .Where(w => w.ResourceType == "A")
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
}
