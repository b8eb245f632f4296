using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderLines;

public class QcOrderLinesService(BeasDbContext beasContext) : IQcOrderLinesRepository
{
    /// <summary>
    /// Decimal places used for measured-value / tolerance rounding when a position
    /// carries no unit of measure or the unit has no measure.dbf entry.
    /// </summary>
    private const int DefaultUnitDecimals = 6;

    private static readonly decimal DefaultMaxValue = 999999m;
    private static readonly decimal NoToleranceLimitsMaxValue = 9999999m;

    /// <summary>
    /// The 4-eye release switches of the inspection plan a sample was generated from.
    /// </summary>
    private sealed record PlanReleaseSettings(
        int? MeasuringRelease,
        int? MeasuringEvaluationMandatory);

    #region IQcOrderLinesRepository Implementation

    public IQueryable<QcOrderLineDto> Get()
    {
        return beasContext.QcOrderLines
            .AsNoTracking()
            .Select(QcOrderLineMapper.FromDbToDto);
    }

    /// <summary>
    /// Records the measuring values of a single order position.
    /// </summary>
    public async Task<QcOrderLineDto> UpdateAsync(
        string chargeId,
        int documentNumber,
        string nodeId,
        int positionId,
        QcOrderLineUpdateDto changes,
        string currentUser)
    {
        var line = await beasContext.QcOrderLines
            .FirstOrDefaultAsync(l =>
                l.ChargeId == chargeId &&
                l.DocumentNumber == documentNumber &&
                l.NodeId == nodeId &&
                l.PositionId == positionId)
            ?? throw new KeyNotFoundException(
                $"QC order position '{positionId}' of sample '{nodeId}' on '{chargeId}/{documentNumber}' was not found.");

        // A closed order is refused before the sample is read, so its message wins over the
        // released-sample message.
        if (await beasContext.QcOrders.AnyAsync(o =>
                o.ChargeId == chargeId &&
                o.DocumentNumber == documentNumber &&
                o.ClosedFlag == "J"))
        {
            throw new InvalidOperationException("This QC order is closed — values can no longer be entered.");
        }

        var sample = await beasContext.QcOrderMeasurements.FirstOrDefaultAsync(m =>
            m.ChargeId == chargeId &&
            m.DocumentNumber == documentNumber &&
            m.NodeId == nodeId);

        if (IsSampleReleased(sample))
        {
            throw new InvalidOperationException(
                "This sample is released — values can no longer be entered.");
        }

        // A request carrying only Release is accepted and does not count as a measurement below.
        if (changes.MeasuredValue == null &&
            changes.MeasuredValueText == null &&
            changes.ValuationId == null &&
            changes.BlockReasonId == null &&
            changes.Ok == null &&
            changes.Release == null)
        {
            throw new ValidationException("No updatable field was provided.");
        }

        // A numeric entry takes a numeric position, a text entry a text position.
        var isTextPosition = string.IsNullOrWhiteSpace(line.Type) || line.Type.Trim() == "M";
        if (changes.MeasuredValue != null && !isTextPosition)
        {
            throw new ValidationException("This position takes a text value, not a numeric one.");
        }

        if (changes.MeasuredValueText != null && isTextPosition)
        {
            throw new ValidationException("This position takes a numeric value, not a text one.");
        }

        if (changes.MeasuredValue != null)
        {
            var decimals = await GetUnitDecimalsAsync(line.UnitOfMeasure);
            // Rounding the value and both limits to the unit's decimals before comparing decides
            // borderline results. With 2 decimals, 2.004 becomes 2.00 and passes a max of 2.00,
            // and 1.005 rounds away from zero to 1.01.
            var value     = decimal.Round(changes.MeasuredValue.Value, decimals, MidpointRounding.AwayFromZero);
            var minValue  = decimal.Round(line.MinValue ?? 0, decimals, MidpointRounding.AwayFromZero);
            var maxValue  = decimal.Round(line.MaxValue ?? DefaultMaxValue, decimals, MidpointRounding.AwayFromZero);

            // Min and max both 0 count as no tolerance limits.
            if (minValue == 0 && maxValue == 0)
            {
                maxValue = NoToleranceLimitsMaxValue;
            }

            line.MeasuredValue = value;
            line.Ok            = value >= minValue && value <= maxValue ? "J" : "N";
        }

        if (changes.MeasuredValueText != null)
        {
            // Destructive like desktop Base: an empty string clears the value, and the text
            // values are displayed verbatim — no trimming.
            line.MeasuredValueText = changes.MeasuredValueText;
        }

        if (changes.ValuationId != null)
        {
            // Ids are space-padded char(10) keys: strip them and look up trimmed, so the stored
            // id is always the trimmed lookup value (desktop's compValuation).
            var valuationId = changes.ValuationId.Trim();

            // Whitespace-only input is trimmed to empty and clears both the id and its text.
            if (valuationId == "")
            {
                line.ValuationId   = null;
                line.ValuationText = null;
            }
            else
            {
                var valuation = await beasContext.QcValuations.FirstOrDefaultAsync(v =>
                    v.ValuationId.Trim() == valuationId)
                    ?? throw new ValidationException($"Valuation '{valuationId}' does not exist.");

                // The stored id is taken from the valuation row, so it may keep that row's
                // padding.
                line.ValuationId   = valuation.ValuationId;
                line.ValuationText = valuation.Description;
            }
        }

        if (changes.BlockReasonId != null)
        {
            // An empty string clears the block reason (desktop Base: blockId = ""); a non-empty
            // id is looked up trimmed and the stored code of the block reason is taken.
            var reasonId = changes.BlockReasonId.Trim();

            if (reasonId == "")
            {
                line.BlockReasonId = null;
                line.BlockReason   = null;
            }
            else
            {
                var reason = await beasContext.QcBlockageReasons.FirstOrDefaultAsync(r =>
                    r.Code.Trim() == reasonId)
                    ?? throw new ValidationException($"Block reason '{reasonId}' does not exist.");

                line.BlockReasonId = reason.Code;
                line.BlockReason   = reason.Description;
            }
        }

        if (changes.Ok != null)
        {
            // The comparison is case-sensitive, so lowercase j or n is rejected.
            if (changes.Ok != "J" && changes.Ok != "N")
            {
                throw new ValidationException("Ok must be 'J' or 'N'.");
            }

            // A manual OK only applies to a position that allows a manual release — otherwise the
            // result is derived from the measured value.
            if ((line.ManualRelease ?? 0) == 0)
            {
                throw new ValidationException(
                    "This position does not allow a manual OK — the result is derived from the measured value.");
            }

            line.Ok = changes.Ok;
        }

        // Any recorded value counts as measured.
        if (changes.MeasuredValue != null ||
            changes.MeasuredValueText != null ||
            changes.ValuationId != null ||
            changes.BlockReasonId != null ||
            changes.Ok != null)
        {
            // Desktop Base stamps the position as measured on every successful value save
            // (freigabe-201 saveMeasureToDB), whatever the four-eye release setting is.
            line.MeasurementPersonId   = currentUser;
            line.MeasurementPersonName = currentUser;
            // The timestamp is local server time, the same as the release stamps.
            line.MeasurementDate       = DateTime.Now;
        }

        // A released position must be measured again once its result is not OK — otherwise
        // the release and four-eye checks of a failed value would be bypassable.
        if (line.Ok == "N" && ((line.Release ?? 0) > 0 || line.ReleasePersonId != null))
        {
            ClearRelease(line);
        }

        if (changes.Release == true)
        {
            if (line.Ok != "J")
            {
                throw new ValidationException("Only positions with result OK can be released.");
            }

            if (await HasReleaseBlockingReasonAsync(line))
            {
                throw new ValidationException(
                    $"Block reason '{line.BlockReasonId}' prevents the release of this position.");
            }

            // Four-eyes principle: the user who measured the position cannot release it herself.
            if (string.Equals(line.MeasurementPersonId, currentUser, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(
                    "Four-eyes principle: the position must be released by a different user than the one who measured it.");
            }

            // An inspection plan demanding an electronic signature on the release cannot be
            // honoured here — refuse instead of stamping the release without signature metadata.
            if (await RequiresESignatureAsync(chargeId, documentNumber))
            {
                throw new InvalidOperationException(
                    "This inspection plan requires an electronic signature for the release — please release the position in the desktop client.");
            }

            StampRelease(line, currentUser);
        }
        else if (changes.Release == false)
        {
            ClearRelease(line);
        }

        // With automatic release, an ok result from a new value or a manual ok releases the
        // position unless a release-blocking block reason is set — recorded by the current user.
        else if ((line.ReleaseAutomatic ?? 0) > 0 &&
                 (changes.Ok != null || changes.MeasuredValue != null) &&
                 line.Ok == "J" &&
                 !await HasReleaseBlockingReasonAsync(line))
        {
            StampRelease(line, currentUser);
        }

        // Saving here first means the position query in QualifiesForFirstReleaseAsync runs against
        // the stored result and release of this position.
        await beasContext.SaveChangesAsync();

        // When this value flipped the sample into "erste Freigabe", stamp the sample board:
        //   - sample inspection flag F (first release) unless the flag is I or R,
        //   - sample release only when the plan has no four-eye release setting.
        var existingFlag = (sample?.InspectionFlag ?? "").Trim();
        if (sample != null && existingFlag != "I" && existingFlag != "R")
        {
            var plan = await GetPlanReleaseSettingsAsync(chargeId, documentNumber);
            // Only a setting of 2 or more makes the valuation mandatory. A missing plan counts as
            // 0 for both switches.
            var measuringMandatory = (plan?.MeasuringEvaluationMandatory ?? 0) >= 2;

            if (await QualifiesForFirstReleaseAsync(chargeId, documentNumber, nodeId, measuringMandatory))
            {
                sample.InspectionFlag = "F";
                // With a four-eye release setting on the plan, only the F flag is set and the
                // sample release stays open.
                if ((plan?.MeasuringRelease ?? 0) == 0)
                {
                    sample.Release           = 1;
                    sample.ReleasePersonId   = currentUser;
                    sample.ReleasePersonName = currentUser;
                    sample.ReleaseDate       = DateTime.Now;
                }

                await beasContext.SaveChangesAsync();
            }
        }

        // Async so the request uses the async SQL path instead of a blocking sync query.
        return await Get().FirstAsync(l =>
            l.ChargeId == chargeId &&
            l.DocumentNumber == documentNumber &&
            l.NodeId == nodeId &&
            l.PositionId == positionId);
    }

    /// <summary>
    /// Desktop Base qualifyMeasArrived: the sample qualifies for the first release once every
    /// relevant position is released with a result of ok, carries no release-blocking block
    /// reason and — when the plan makes the measuring evaluation mandatory — a valuation.
    /// </summary>
    private async Task<bool> QualifiesForFirstReleaseAsync(
        string chargeId,
        int documentNumber,
        string nodeId,
        bool valuationMandatory)
    {
        var lines = await beasContext.QcOrderLines
            .Where(l => l.ChargeId == chargeId && l.DocumentNumber == documentNumber && l.NodeId == nodeId)
            .ToListAsync();

        // A null Relevant counts as relevant, and a null Ok or Release counts as not OK or not
        // released.
        var relevant = lines.Where(l => (l.Relevant ?? "J") == "J").ToList();
        // A sample without any relevant position never qualifies.
        if (relevant.Count == 0)
        {
            return false;
        }

        // Every relevant position must be released with a result of ok.
        if (relevant.Any(l => (l.Ok ?? "N") != "J" || (l.Release ?? 0) == 0))
        {
            return false;
        }

        // No position with a release-blocking block reason (old reasons blank out the stored id).
        var blockReasonIds = lines.Select(l => (l.BlockReasonId ?? "").Trim())
            .Where(id => id != "").Distinct().ToList();
        if (blockReasonIds.Count > 0 && await beasContext.QcBlockageReasons.AnyAsync(r =>
            blockReasonIds.Contains(r.Code.Trim()) && r.ReleaseBlock > 0))
        {
            return false;
        }

        // Every position needs a valuation once the plan makes it mandatory.
        return !valuationMandatory || relevant.All(l => !string.IsNullOrWhiteSpace(l.ValuationId));
    }

    private Task<PlanReleaseSettings?> GetPlanReleaseSettingsAsync(string chargeId, int documentNumber)
    {
        // Only plan rows with an empty CustomerId are considered, and the first match supplies the
        // settings.
        return (from h in beasContext.QcOrders
                join p in beasContext.QcInspectionPlans on h.InspectionOrder equals p.ItemCode
                where h.ChargeId == chargeId && h.DocumentNumber == documentNumber && p.CustomerId == ""
                select new PlanReleaseSettings(p.MeasuringRelease, p.MeasuringEvaluationMandatory))
            .FirstOrDefaultAsync();
    }

    private Task<bool> RequiresESignatureAsync(string chargeId, int documentNumber)
    {
        // The signature is required if any matching plan row has a positive MeasuringESignature.
        // No matching plan means no signature.
        return (from h in beasContext.QcOrders
                join p in beasContext.QcInspectionPlans on h.InspectionOrder equals p.ItemCode
                where h.ChargeId == chargeId && h.DocumentNumber == documentNumber && p.CustomerId == ""
                select p.MeasuringESignature)
            .AnyAsync(e => e > 0);
    }

    /// <summary>
    /// A sample counts as released once its inspection flag is F (first release) or its
    /// release is set.
    /// </summary>
    private static bool IsSampleReleased(QcOrderMeasurement.QcOrderMeasurementDB? sample)
    {
        if (sample is null)
        {
            return false;
        }

        // Any release value of 1 or more counts, as well as flag F after trimming.
        return (sample.InspectionFlag ?? "").Trim() == "F" || (sample.Release ?? 0) >= 1;
    }

    /// <summary>
    /// decimals of a position's unit of measure (measure.dbf) — measured values and tolerance
    /// limits are rounded to this, like desktop Base. Falls back to six decimal places when
    /// the unit is unknown.
    /// </summary>
    private async Task<int> GetUnitDecimalsAsync(string? unitOfMeasure)
    {
        if (string.IsNullOrWhiteSpace(unitOfMeasure))
        {
            return DefaultUnitDecimals;
        }

        var unit = unitOfMeasure.Trim();
        var decimals = await beasContext.UnitsOfMeasureBeas
            .Where(u => u.UomCode.Trim() == unit)
            .Select(u => u.Decimals)
            .FirstOrDefaultAsync();

        // The result is clamped to 0..28 because decimal.Round throws for decimals outside that
        // range. A unit that is found but has a null Decimals also falls back to six.
        return decimals == null ? DefaultUnitDecimals : Math.Clamp((int)decimals.Value, 0, 28);
    }

    /// <summary>
    /// desktop Base releaseMeasure: a position with a release-blocking block reason may not be
    /// released. Old block-reason codes blank out the stored reference (BlockReasonId is null),
    /// in which case there is nothing to block.
    /// </summary>
    private async Task<bool> HasReleaseBlockingReasonAsync(QcOrderLine.QcOrderLineDB line)
    {
        if (string.IsNullOrWhiteSpace(line.BlockReasonId))
        {
            return false;
        }

        // The stored reference may be space-padded char(10) — desktop trims on the lookup.
        var reasonId = line.BlockReasonId.Trim();
        return await beasContext.QcBlockageReasons.AnyAsync(r => r.Code.Trim() == reasonId && r.ReleaseBlock > 0);
    }

    private static void StampRelease(QcOrderLine.QcOrderLineDB line, string currentUser)
    {
        line.Release           = 1;
        line.ReleasePersonId   = currentUser;
        line.ReleasePersonName = currentUser;
        line.ReleaseDate       = DateTime.Now;
    }

    /// <summary>
    /// Removes a position's release — desktop stores 0 (not NULL) in QC_ORDER_LINES and clears
    /// the release person/date as well.
    /// </summary>
    private static void ClearRelease(QcOrderLine.QcOrderLineDB line)
    {
        line.Release           = 0;
        line.ReleasePersonId   = null;
        line.ReleasePersonName = null;
        line.ReleaseDate       = null;
    }

    #endregion
}
