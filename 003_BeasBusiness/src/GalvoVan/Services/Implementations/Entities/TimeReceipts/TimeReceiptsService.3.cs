/*
 * Helpers for the time receipt service. They recompute routing operation sums from labor
 * confirmations, open or close an operation, and fill a caller-supplied TimeReceiptDefaultsDto
 * from the resource, the work order and the routing resource lines. They also validate and convert
 * reported quantities, compute a duration from a legacy response or locally, and post raw JSON to
 * the legacy API. The defaults helpers read OrderId, PosId, OrderPosId and Quantity from the dto,
 * so the caller must fill those first. Legacy failures and invalid input surface as
 * RenrizaOperationException carrying an HTTP status.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.Docuware;
using BeasBusiness.Models.Interfaces;
using BeasBusiness.Models.MaterialReceipt;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.WorkOrder.Archive;
using BeasBusiness.Models.WorkOrder.Serial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Others.Application.ExecutionContext.Interfaces;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.LegacyApi.Interfaces;
using BeasBusiness.Others.Logging.Interfaces;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts;

public partial class TimeReceiptsService : ITimeReceiptsRepository
{
    // ---- Recompute routing hours + operation quantities from (re)booked LabConf ----------
    private async Task RecalculateSumsAsync(int docEntry, CancellationToken ct)
    {
        // Each distinct TraId on this document names a routing operation (PosId) that has
        // confirmations, so only those operations are refreshed below.
        var posIds = await beasContext.LaborConfirmations
            .Where(l => l.DocEntry == docEntry)
            .Select(l => l.TraId)
            .Distinct()
            .ToListAsync(ct);
        // Without confirmations there is nothing to sum, and returning early avoids issuing an
        // update against an empty position list.
        if (posIds.Count == 0)
        {
            return;
        }

        var ops = beasContext.WorkOrderRoutings
            .Where(o => o.DocEntry == docEntry && posIds.Contains(o.PosId));
        // One set-based UPDATE in which every column gets a correlated subquery over confirmations
        // matching document, line (BelposId = LineNumber) and position. OripSum and OripUom both
        // take WorkTime, the *Sum columns take the PrevQuery1 quantities and the *Uom columns the
        // plain ones. ExecuteUpdate bypasses the change tracker, so routing entities already
        // tracked in beasContext keep their old values.
        await ops.ExecuteUpdateAsync(s => s
            .SetProperty(o => o.OripSum, o => beasContext.LaborConfirmations
                .Where(l => l.DocEntry == o.DocEntry && l.BelposId == o.LineNumber && l.TraId == o.PosId)
                .Sum(l => l.WorkTime))
            .SetProperty(o => o.BinvSum, o => beasContext.LaborConfirmations
                .Where(l => l.DocEntry == o.DocEntry && l.BelposId == o.LineNumber && l.TraId == o.PosId)
                .Sum(l => l.QuantityGoodPrevQuery1))
            .SetProperty(o => o.ScraSum, o => beasContext.LaborConfirmations
                .Where(l => l.DocEntry == o.DocEntry && l.BelposId == o.LineNumber && l.TraId == o.PosId)
                .Sum(l => l.QuantityScrapPrevQuery1))
            .SetProperty(o => o.OripUom, o => beasContext.LaborConfirmations
                .Where(l => l.DocEntry == o.DocEntry && l.BelposId == o.LineNumber && l.TraId == o.PosId)
                .Sum(l => l.WorkTime))
            .SetProperty(o => o.BinvUom, o => beasContext.LaborConfirmations
                .Where(l => l.DocEntry == o.DocEntry && l.BelposId == o.LineNumber && l.TraId == o.PosId)
                .Sum(l => l.QuantityGood))
            .SetProperty(o => o.ScraUom, o => beasContext.LaborConfirmations
                .Where(l => l.DocEntry == o.DocEntry && l.BelposId == o.LineNumber && l.TraId == o.PosId)
                .Sum(l => l.QuantityScrap)),
            ct);
    }

    private async Task SetOperationClosedAsync(int docEntry, int lineNumber, int posId, bool closed, CancellationToken ct)
    {
        // The operation is keyed by document, line and position together; if no such row exists
        // the call silently does nothing.
        var operation = await beasContext.WorkOrderRoutings
            .FirstOrDefaultAsync(o => o.DocEntry == docEntry && o.LineNumber == lineNumber && o.PosId == posId, ct);
        if (operation == null)
        {
            return;
        }

        operation.Closed = closed;
        // SaveChangesAsync also flushes any other pending tracked changes in the shared context.
        await beasContext.SaveChangesAsync(ct);
    }

    // TimeTypeID / WorkCenter / WorkPlace from the resource.
    private async Task ApplyResourceDefaultsAsync(TimeReceiptDefaultsDto defaults, string resourceId, CancellationToken ct)
    {
        // Only the stored ResourceId is trimmed, so a padded resourceId argument will not match
        // any resource.
        var resource = await beasContext.HrResources
            .Where(r => r.ResourceId.Trim() == resourceId)
            .Select(r => new { r.CostObjectType, r.IssueCost })
            .FirstOrDefaultAsync(ct);
        // Null when the resource is not found or has no CostObjectType.
        defaults.TimeTypeId = resource?.CostObjectType?.Trim();

        // IssueCost on the resource wins; only when it is blank or the resource is missing does
        // the first HrResourcesCos row with this cost object supply DefAcctAbs.
        var workCenter = !string.IsNullOrWhiteSpace(resource?.IssueCost)
            ? resource.IssueCost.Trim()
            : await beasContext.HrResourcesCos
                .Where(r => r.CostObject.Trim() == resourceId)
                .Select(r => (string?)r.DefAcctAbs)
                .FirstOrDefaultAsync(ct);
        defaults.WorkCenter = workCenter?.Trim();

        // WorkPlace is looked up only when a work center was found; otherwise it keeps whatever
        // value the dto already had.
        if (!string.IsNullOrWhiteSpace(workCenter))
        {
            defaults.WorkPlace = await beasContext.HrInstitutions
                .Where(i => i.Institution.Trim() == workCenter.Trim())
                .Select(i => (string?)i.Cost2)
                .FirstOrDefaultAsync(ct);
        }
    }

    /// <summary>
    /// Matching is case-sensitive after trimming, so " J" and "Y" count as yes, but "y" does not.
    /// </summary>
    private static bool IsYes(string? flag) => flag != null && flag.Trim() is "J" or "Y";

    // A negative production/scrap quantity is not allowed.
    private static void EnsureQuantitiesNotNegative(TimeReceiptDto dto)
    {
        // The `is < 0` pattern is false for null, so missing quantities pass; both the base and
        // RUoM fields are checked and rejected with status 400.
        if ((dto.QuantityGood is < 0) || (dto.QuantityGoodRUoM is < 0))
        {
            throw new RenrizaOperationException("A negative production quantity is not allowed.", 400);
        }
        if ((dto.QuantityScrap is < 0) || (dto.QuantityScrapRUoM is < 0))
        {
            throw new RenrizaOperationException("A negative scrap quantity is not allowed.", 400);
        }
    }

    // Booked RUoM quantity * own→base factor (identity when there is no positive factor).
    private static decimal? ToBaseQuantity(decimal? reported, decimal? storedReported, decimal? bookedFallback, decimal? factor)
    {
        // A missing or unchanged report keeps the already booked base quantity. For example, with
        // reported 5, stored 3 and factor 12 the result is 60; with factor null or 0 it is 5.
        if (reported == null || reported == storedReported)
        {
            return bookedFallback;
        }
        return reported.Value * (factor is > 0 ? factor.Value : 1);
    }

    // Shortage/variance fields computed from QuantityPlanned and the reported output.
    // Kept server-side so the UI only reports raw figures.
    private async Task ApplyQuantityDefaultsAsync(TimeReceiptDefaultsDto defaults, decimal? quantityPlanned, CancellationToken ct)
    {
        var orderQuantity = await beasContext.WorkOrders
            .Where(o => o.DocEntry == defaults.OrderId)
            .Select(o => (decimal?)o.PlannedQuantity)
            .FirstOrDefaultAsync(ct);
        // Planned time per order unit: with quantityPlanned 120 and order PlannedQuantity 40 it is
        // 3. A missing or zero order quantity yields 0 instead of dividing by zero.
        decimal plannedCarry = orderQuantity > 0 ? (quantityPlanned ?? 0) / orderQuantity.Value : 0;

        defaults.PlanTimePerUoM = plannedCarry;
        // With Quantity 10 and plannedCarry 3 the shortage is 7; the RUoM variant uses
        // QuantityRUoM the same way.
        defaults.ShortageId = 0 + defaults.Quantity - plannedCarry;
        defaults.ShortageIdRUoM = 0 + defaults.QuantityRUoM - plannedCarry;
    }

    /// <summary>
    /// Reads the operation's resource lines in one ordered query and splits them in memory. Type
    /// "W" lines become Tools, type "A" lines become ParallelPositions, and any other type is
    /// dropped. The final Trim on each display text removes the stray space left when ToolCode or
    /// AdditionalInfo is null.
    /// </summary>
    private async Task ApplyToolAndParallelDefaultsAsync(TimeReceiptDefaultsDto defaults, CancellationToken ct)
    {
        // The int? cast lets MaxAsync return null when no line matches this tool position, instead
        // of throwing on an empty set.
        defaults.SortPosition = await beasContext.WorkOrderRoutingDalrorel
            .Where(w => w.ToolPositionId == defaults.PosId && w.PosId == defaults.OrderPosId && w.DocEntry == defaults.OrderId)
            .MaxAsync(w => (int?)w.SortPosition, ct);

        // Tool and parallel-position candidates: routing DALROREL resource lines for the current operation.
        var resourceLines = await beasContext.WorkOrderRoutingDalrorel
            .Where(w => w.DocEntry == defaults.OrderId && w.PosId == defaults.OrderPosId)
            .OrderBy(w => w.SortPosition)
            .Select(w => new
            {
                w.ToolPositionId,
                w.ResourceType,
                SortPosition = (int?)w.SortPosition,
                w.ToolCode,
                w.AdditionalInfo,
                w.TimeTypeId
            })
            .ToListAsync(ct);

        // Tools: resource lines of type "W".
        defaults.Tools = resourceLines
            .Where(w => w.ResourceType == "W")
            .Select(w => new TimeReceiptToolDto
            {
                ToolPositionId = w.ToolPositionId,
                ToolCode = w.ToolCode?.Trim(),
                Display = (w.ToolCode?.Trim() + " " + w.AdditionalInfo).Trim()
            })
            .ToList();

        // Parallel positions: resource lines of type "A".
        defaults.ParallelPositions = resourceLines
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

    /// <summary>
    /// Only rows whose User is blank after trimming are considered; the Value is returned
    /// untrimmed, or null when no row matches.
    /// </summary>
    private Task<string?> ReadCompanySetupAsync(string variableId, CancellationToken ct) =>
        beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(s => s.VariableId.Trim() == variableId && s.User.Trim() == "")
            .Select(s => s.Value)
            .FirstOrDefaultAsync(ct);

    // ---- Time calculation -------------------------------------------------------------
    // Duration (minutes) between the from/to timestamps; a response we cannot read yields the
    // naive local duration.

    // Duration / LogInfoHtml from a "value"-wrapped or bare object; the duration arrives as a
    // JSON number or as text. Null when the body is no object or cannot be read.
    private static TimeCalculationResultDto? ParseTimeCalculationResponse(string body)
    {
        // An empty body cannot be parsed, so it yields null without attempting JSON parsing.
        if (string.IsNullOrWhiteSpace(body))
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(body);
            var root = document.RootElement;
            // An object with a "value" property is unwrapped one level; any other shape is
            // inspected as it is.
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("value", out var value))
            {
                root = value;
            }
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("Duration", out var duration))
            {
                return null;
            }

            // Text durations are parsed with the invariant culture, so "12.5" gives 12.5 and a
            // JSON null string gives 0. A number too large for decimal makes GetDecimal throw
            // FormatException, which is caught below.
            return new TimeCalculationResultDto
            {
                Duration = duration.ValueKind == JsonValueKind.Number
                    ? duration.GetDecimal()
                    : decimal.Parse(duration.GetString() ?? "0", NumberStyles.Number, CultureInfo.InvariantCulture),
                LogInfoHtml = root.TryGetProperty("LogInfoHtml", out var log) ? log.GetString() : null
            };
        }
        catch (JsonException)
        {
            // Malformed JSON yields null.
            return null;
        }
        catch (FormatException)
        {
            // Unparseable duration text or an out-of-range number yields null.
            return null;
        }
    }

    // Local fallback: plain difference between the combined timestamps (HH:mm or HH:mm:ss),
    // in minutes rounded to two decimals. A to time before the from time on the same date means
    // the receipt runs past midnight (night shift) -> the next day.
    private static TimeCalculationResultDto NaiveTimeCalculation(TimeCalculationRequestDto request)
    {
        // Both times go through ParseTimeOfDay, so an unreadable time ends the calculation with a
        // 400 error instead of a zero duration.
        var from = request.FromDate.ToDateTime(ParseTimeOfDay(request.FromTime, nameof(request.FromTime)));
        var to = request.ToDate.ToDateTime(ParseTimeOfDay(request.ToTime, nameof(request.ToTime)));
        // With the same date, from 22:00 and to 06:00, the end moves to the next day and the
        // result is 480 minutes. Reversed times on different dates are not shifted, so they fall
        // to the clamp below.
        if (to < from && request.ToDate == request.FromDate)
        {
            to = to.AddDays(1);
        }

        // Negative spans clamp to 0; 08:00 to 08:20:30 gives 20.5 minutes.
        return new TimeCalculationResultDto
        {
            Duration = Math.Max(0, Math.Round((decimal)(to - from).TotalMinutes, 2)),
            LogInfoHtml = null
        };
    }

    private static TimeOnly ParseTimeOfDay(string value, string field)
    {
        // Both HH:mm and HH:mm:ss are read with the invariant culture, and the field name in the
        // message tells the client which input was wrong.
        if (!TimeOnly.TryParse(value, CultureInfo.InvariantCulture, out var time))
        {
            throw new RenrizaOperationException(
                $"'{value}' is not a valid time for {field} (expected HH:mm or HH:mm:ss).", 400);
        }

        return time;
    }

    private async Task<string> PostToLegacyAsync(string endpoint, string rawJson, CancellationToken ct)
    {
        // The caller's JSON is forwarded untouched as a UTF-8 application/json body.
        var request = new StringContent(rawJson, Encoding.UTF8, "application/json");
        var response = await legacyApiClient.PostAsync(endpoint, request, ct);
        // The body is read before the status check so that an error response can still supply its
        // text.
        var content = await response.Content.ReadAsStringAsync(ct);
        if (!response.IsSuccessStatusCode)
        {
            // An extracted SAP message is preferred, otherwise the raw body is used; the legacy
            // status code is passed on as the exception status.
            var message = LegacyApiError.ExtractSapMessage(content) ?? content;
            throw new RenrizaOperationException("RENRIZA Error: " + message, (int)response.StatusCode);
        }

        // On success the raw response text is returned for the caller to parse.
        return content;
    }
}
