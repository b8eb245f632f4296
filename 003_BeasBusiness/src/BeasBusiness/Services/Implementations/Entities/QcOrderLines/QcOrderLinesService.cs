using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Models.QcValuation;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Services.Implementations.Entities.QcOrders;
using BeasBusiness.Services.Implementations.Entities.QcTemplates;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderLines;

/// <summary>EF Core implementation of the <see cref="IQcOrderLinesRepository"/> interface.</summary>
public class QcOrderLinesService : IQcOrderLinesRepository
{
    private readonly BeasDbContext beasContext;
    private readonly IQcOrderBatchOptionsRepository batchOptions;

    private sealed record PlanReleaseSettings(int? MeasuringRelease, int? MeasuringEvaluationMandatory);

    // Decimal places applied when no unit of measure is defined.
    private const int DefaultUnitDecimals = 6;
    // The measured value is stored rounded to six decimals.
    private const int StoredValueDecimals = 6;

    // Station id stamped on measurements and releases made through the web.
    private const string WebStationId = "WEB";

    // Column lengths of the person and pick-list fields.
    private const int PersonIdLength = 20;
    private const int PersonNameLength = 50;
    private const int PickListLength = 255;

    public QcOrderLinesService(BeasDbContext beasContext, IQcOrderBatchOptionsRepository batchOptions)
    {
        this.beasContext = beasContext;
        this.batchOptions = batchOptions;
    }

    /// <summary>Every inspection-order position, projected onto its read model.
    /// Unfiltered — the caller queries.</summary>
    public IQueryable<QcOrderLineDto> Get()
    {
        return beasContext.QcOrderLines
            .AsNoTracking()
            .Select(QcOrderLineMapper.FromDbToDto);
    }

    /// <summary>Saves a manual input on one position (matched by its four-column key)
    /// and returns the refreshed read model. Fields left null in <paramref name="changes"/>
    /// stay untouched.</summary>
    public async Task<QcOrderLineDto> UpdateAsync(string chargeId, int documentNumber, string nodeId, int positionId,
        QcOrderLineUpdateDto changes, string currentUser)
    {
        QcOrderLineDB line = await beasContext.QcOrderLines.FirstOrDefaultAsync(l =>
            l.ChargeId == chargeId && l.DocumentNumber == documentNumber &&
            l.NodeId == nodeId && l.PositionId == positionId)
            ?? throw new EntityNotFoundException("QC_ORDER_POSITION",
                chargeId, documentNumber, nodeId, positionId);

        QcOrderMeasurementDB sample = await EnsureOpenForEntryAsync(chargeId, documentNumber, nodeId);

        string rollUpError = null;

        bool valueEntryRequest = changes.MeasuredValue != null
            || changes.MeasuredValueText != null
            || changes.ValuationId != null
            || changes.BlockReasonId != null
            || changes.BlockReason != null
            || changes.ValuationText != null
            || changes.Ok != null;
        if (!valueEntryRequest && changes.Release == null)
            throw new ValidationException("No updatable field was provided.");

        // A released position is read-only for values; unticking Released is still allowed.
        if (valueEntryRequest && changes.Release != false && IsPositionLocked(line))
        {
            throw new InvalidOperationException(
                "This position is released — untick Released to change its values.");
        }

        // A numeric position (type M or none) takes a number, any other type takes text.
        bool numericKind = string.IsNullOrWhiteSpace(line.Type) || line.Type.Trim() == "M";
        // Clearing the number with an empty string is valid on a numeric position.
        bool clearNumber = numericKind && changes.MeasuredValue == null && changes.MeasuredValueText?.Trim() == "";
        if (changes.MeasuredValue != null && !numericKind)
            throw new ValidationException("This position takes a text value, not a numeric one.");
        if (changes.MeasuredValueText != null && numericKind && !clearNumber)
            throw new ValidationException("This position takes a numeric value, not a text one.");

        if (changes.MeasuredValue != null)
        {
            // The stored value keeps six decimals; the judgement rounds the entered
            // value to the decimals of the position's unit.
            decimal measured = Math.Round(changes.MeasuredValue.Value, StoredValueDecimals, MidpointRounding.AwayFromZero);
            line.MeasuredValue = measured;
            // The text form drops trailing zeros and always uses a dot, so 12.500000 is stored as
            // "12.5" whatever the server culture.
            line.MeasuredValueText = measured.ToString("0.######", CultureInfo.InvariantCulture);
            // The unrounded input is judged, so the judgement rounds only once, to the unit's
            // decimals, and not first to six decimals and then again.
            line.Ok = await JudgeAsync(line, changes.MeasuredValue.Value);
        }
        else if (clearNumber)
        {
            // Clearing a number empties the value and judges the position again.
            line.MeasuredValue = 0;
            line.MeasuredValueText = "";
            // An empty value judges not OK, the same as when the position is judged again.
            line.Ok = "N";
        }
        else if (changes.MeasuredValueText != null)
        {
            line.MeasuredValueText = changes.MeasuredValueText;
            line.MeasuredValue = 0;
            // A text position judges OK as soon as it holds any non-blank text.
            line.Ok = changes.MeasuredValueText.Trim() != "" ? "J" : "N";
        }

        // Valuation: an empty value clears it, a non-empty one must match a valuation code.
        if (changes.ValuationId != null && BeasBusiness.Services.Implementations.Entities.QcOrders.QcStatusCatalogLookup.CodeChanged(line.ValuationId, changes.ValuationId))
        {
            string valuationId = changes.ValuationId.Trim();
            if (valuationId == "")
            {
                line.ValuationId = null;
                line.ValuationText = null;
            }
            else
            {
                QcValuationDB valuation = await beasContext.QcValuations.FirstOrDefaultAsync(v => v.ValuationId.Trim() == valuationId) ?? throw new ValidationException($"Valuation '{valuationId}' does not exist.");
                line.ValuationId = valuation.ValuationId;
                line.ValuationText = valuation.Description;
            }
        }

        // Block reason: an empty value clears it, a non-empty one must match a blockage reason code.
        if (changes.BlockReasonId != null && BeasBusiness.Services.Implementations.Entities.QcOrders.QcStatusCatalogLookup.CodeChanged(line.BlockReasonId, changes.BlockReasonId))
        {
            string reasonId = changes.BlockReasonId.Trim();
            if (reasonId == "")
            {
                line.BlockReasonId = null;
                line.BlockReason = null;
            }
            else
            {
                QcBlockageReasonDB reason = await beasContext.QcBlockageReasons.FirstOrDefaultAsync(r => r.Code.Trim() == reasonId) ?? throw new ValidationException($"Block reason '{reasonId}' does not exist.");
                line.BlockReasonId = reason.Code;
                line.BlockReason = reason.Description;
            }
        }

        // These free-text overrides run after the catalog lookups, so a text sent with a code
        // replaces the catalog description just written.
        line.BlockReason = changes.BlockReason ?? line.BlockReason;
        line.ValuationText = changes.ValuationText ?? line.ValuationText;

        // A manual OK overrides the judgement, but only on a position that allows it.
        if (changes.Ok != null)
        {
            if (changes.Ok != "J" && changes.Ok != "N")
                throw new ValidationException("Ok must be 'J' or 'N'.");
            // The manual OK is applied after the value judgement, so it wins when both arrive in
            // one request.
            if ((line.ManualRelease ?? 0) == 0)
                throw new ValidationException("This position does not allow a manual OK — the result is derived from the measured value.");

            line.Ok = changes.Ok;
        }

        // The current person is resolved on first use.
        QcOrderPersonName.QcPerson person = null;

        async Task<QcOrderPersonName.QcPerson> ResolveCurrentPersonAsync()
            => person ??= await QcOrderPersonName.ResolvePersonAsync(beasContext, currentUser);

        // Stamp the person who entered the values.
        if (valueEntryRequest)
        {
            person = await ResolveCurrentPersonAsync();
            line.MeasurementPersonId = Fit(person.Id, PersonIdLength);
            line.MeasurementPersonName = Fit(person.Name, PersonNameLength);
            line.MeasurementStationId = WebStationId;
            line.MeasurementDate = DateTime.Now;
        }

        // A position that does not judge OK cannot carry a release.
        if (line.Ok == "N" && ((line.Release ?? 0) > 0 || line.ReleasePersonId != null))
            ClearRelease(line);

        if (changes.Release == true)
        {
            if (line.Ok != "J")
                throw new ValidationException("Only positions with result OK can be released.");

            if (await HasReleaseBlockingReasonAsync(line))
                throw new ValidationException(
                    $"Block reason '{line.BlockReasonId}' prevents the release of this position.");

            // The person may already be resolved by the value stamp above; the local function
            // caches it, so the user is looked up at most once per request.
            person ??= await ResolveCurrentPersonAsync();

            // Four-eyes principle: the person releasing must not be the one who measured it.
            QcOrderPersonName.QcPerson releasePerson = person;
            // Both the resolved person ID and the raw login are compared, because either one may
            // have been stamped on the measurement. Both are truncated to the column length, the
            // same way they were stored.
            if (WasMeasuredBy(line, releasePerson, currentUser))
                throw new InvalidOperationException(
                    "Four-eyes principle: the position must be released by a different user than the one who measured it.");

            // A plan that requires an electronic signature cannot be released here.
            if (await RequiresESignatureAsync(chargeId, documentNumber))
                throw new InvalidOperationException(
                    "This inspection plan requires an electronic signature for the release — please release the position in the desktop client.");

            StampRelease(line, person);
        }
        else if (changes.Release == false)
        {
            // An automatic release follows the OK result and cannot be removed by hand.
            if (HoldsAutomaticRelease(line))
                throw new InvalidOperationException(
                    "This position is released automatically while its result is OK — its release cannot be removed by hand.");
            ClearRelease(line);
        }
        else if ((line.ReleaseAutomatic ?? 0) > 0
                 && (changes.Ok != null || changes.MeasuredValue != null || changes.MeasuredValueText != null)
                 && line.Ok == "J" && !await HasReleaseBlockingReasonAsync(line))
        {
            // An automatically released position is released again after a change that keeps it OK.
            person ??= await ResolveCurrentPersonAsync();
            StampRelease(line, person);
        }

        line.ModifiedTimestamp = DateTime.Now;
        line.ModifiedUser = currentUser;
        // The position is saved first, because QualifiesForFirstReleaseAsync reads all positions
        // of the sample back from the database and must see this change.
        await beasContext.SaveChangesAsync();

        // Only a sample whose inspection flag is neither I nor R rolls up to the order.
        string inspectionFlag = (sample?.InspectionFlag ?? "").Trim();
        if (sample != null && inspectionFlag != "I" && inspectionFlag != "R")
        {
            QcOrderLinesService.PlanReleaseSettings planSettings = await GetPlanReleaseSettingsAsync(chargeId, documentNumber);
            // A plan value of 2 or more makes a valuation mandatory on every relevant position; no
            // plan means not mandatory.
            bool valuationMandatory = (planSettings?.MeasuringEvaluationMandatory ?? 0) >= 2;
            bool qualifies = await QualifiesForFirstReleaseAsync(
                chargeId, documentNumber, nodeId, valuationMandatory);
            if (qualifies)
            {
                sample.InspectionFlag = "F";
                // The sample is released here only when the plan has no separate measuring
                // release, or when no plan exists. Otherwise it is only flagged F.
                if ((planSettings?.MeasuringRelease ?? 0) == 0)
                {
                    sample.Release = 1;
                    // The sample release stores the raw login as both ID and name, without
                    // truncating it to the column lengths used on the position.
                    sample.ReleasePersonId = currentUser;
                    sample.ReleasePersonName = currentUser;
                    sample.ReleaseDate = DateTime.Now;
                }

                await beasContext.SaveChangesAsync();

                // The roll-up runs only after the sample release is saved. Its error is returned
                // in the read model rather than thrown, so the position change stays saved.
                if (sample.Release == 1)
                    rollUpError = await RollUpToOrderAsync(chargeId, documentNumber, currentUser);
            }
        }

        QcOrderLineDto updated = await Get().FirstAsync(l =>
            l.ChargeId == chargeId && l.DocumentNumber == documentNumber &&
            l.NodeId == nodeId && l.PositionId == positionId);
        updated.BatchReleaseError = rollUpError;
        return updated;
    }

    /// <summary>Changes the definition of one position (matched by its four-column key)
    /// and returns the refreshed read model. A change of limits, unit, type or manual
    /// release judges the position again.</summary>
    public async Task<QcOrderLineDto> UpdateDefinitionAsync(string chargeId, int documentNumber, string nodeId, int positionId,
        QcOrderLineDefinitionDto definition, string currentUser)
    {
        QcOrderLineDB line = await beasContext.QcOrderLines.FirstOrDefaultAsync(l =>
            l.ChargeId == chargeId && l.DocumentNumber == documentNumber &&
            l.NodeId == nodeId && l.PositionId == positionId)
            ?? throw new EntityNotFoundException("QC_ORDER_POSITION",
                chargeId, documentNumber, nodeId, positionId);

        await EnsureOpenForEntryAsync(chargeId, documentNumber, nodeId);

        if (IsPositionLocked(line))
            throw new InvalidOperationException("This position is released — untick Released to change it.");

        string type = QcTemplateFieldRules.NormalizeType(definition.Type);
        // The type is locked while a value exists, so a text value can never sit on a numeric
        // position or the other way round.
        if (QcTemplateFieldRules.CodeChanged(line.Type, type) && !string.IsNullOrWhiteSpace(line.MeasuredValueText))
            throw new InvalidOperationException("This position has a value — clear the value to change its type.");

        QcTemplateFieldRules.EnsureLimitsFitType(type, definition.MinValue, definition.TargetValue, definition.MaxValue, definition.UnitOfMeasure);
        QcTemplateFieldRules.EnsureTargetWithinLimits(definition.MinValue, definition.TargetValue, definition.MaxValue);
        await QcTemplateFieldRules.EnsureUnitExistsAsync(beasContext, definition.UnitOfMeasure);
        await QcTemplateFieldRules.EnsureToolExistsAsync(beasContext, definition.ToolId);

        string qualityStandardId = (definition.QualityStandardId ?? "").Trim();
        // The code is compared trimmed, so an empty or missing standard fails this check.
        if (!await beasContext.QcTemplates.AnyAsync(t => t.Code == qualityStandardId))
            throw FieldValidationException.ReferenceNotFound("QualityStandardId", "QC_TEMPLATE", qualityStandardId);

        string pickList = QcTemplateFieldRules.DesktopLineBreaks(definition.QcPickList);
        new FieldErrors().MaxLength("QcPickList", pickList, PickListLength).ThrowIfAny();

        // A text-list position always allows a manual OK.
        int? manualRelease = type == "L" ? 1 : definition.ManualRelease;

        // The target value is left out on purpose: it does not take part in JudgeAsync.
        bool judgeAgain = line.MinValue != definition.MinValue
            || line.MaxValue != definition.MaxValue
            || QcTemplateFieldRules.CodeChanged(line.UnitOfMeasure, definition.UnitOfMeasure)
            || QcTemplateFieldRules.CodeChanged(line.Type, type)
            || (line.ManualRelease ?? 0) != (manualRelease ?? 0);

        line.PositionText = definition.PositionText;
        line.SortId = definition.SortId;
        line.QualityStandardId = qualityStandardId;
        line.Description = QcTemplateFieldRules.DesktopLineBreaks(definition.Description);
        line.Type = type;
        line.QcPickList = pickList;
        line.MinValue = definition.MinValue;
        line.TargetValue = definition.TargetValue;
        line.MaxValue = definition.MaxValue;
        line.UnitOfMeasure = definition.UnitOfMeasure;
        // A position of type T is never relevant, so it never blocks the first release of its
        // sample.
        line.Relevant = type == "T" ? "N" : QcTemplateFieldRules.NormalizeFlag(definition.Relevant, "Relevant");
        line.ManualRelease = manualRelease;
        line.ReleaseAutomatic = definition.ReleaseAutomatic;
        line.PrintFlag = QcTemplateFieldRules.NormalizeFlag(definition.PrintFlag, "Print");
        line.ToolId = definition.ToolId;
        line.GroupId = definition.GroupId;
        line.Bitmap = definition.Bitmap;
        line.ColorId = definition.ColorId;
        line.UDF1 = definition.UDF1;
        line.UDF2 = definition.UDF2;
        line.UDF3 = definition.UDF3;
        line.UDF4 = definition.UDF4;

        if (judgeAgain)
            await JudgeAgainAsync(line);

        line.ModifiedTimestamp = DateTime.Now;
        line.ModifiedUser = currentUser;
        await beasContext.SaveChangesAsync();

        return await Get().FirstAsync(l =>
            l.ChargeId == chargeId && l.DocumentNumber == documentNumber &&
            l.NodeId == nodeId && l.PositionId == positionId);
    }

    /// <summary>Judges a numeric position without manual OK again from its stored value;
    /// an empty value judges not OK. A not-OK result takes the release back.</summary>
    private async Task JudgeAgainAsync(QcOrderLineDB line)
    {
        bool numericKind = string.IsNullOrWhiteSpace(line.Type) || line.Type.Trim() == "M";
        // Positions with a manual OK keep the judgement set by hand, and text positions keep
        // theirs; only numeric positions judged automatically are judged again.
        if (!numericKind || (line.ManualRelease ?? 0) > 0)
            return;

        line.Ok = !string.IsNullOrWhiteSpace(line.MeasuredValueText)
            ? await JudgeAsync(line, line.MeasuredValue ?? 0)
            : "N";

        if (line.Ok == "N" && ((line.Release ?? 0) > 0 || line.ReleasePersonId != null))
            ClearRelease(line);
    }

    /// <summary>Rolls the release up onto the order and its batches. Returns the batch
    /// release error, or null.</summary>
    private async Task<string> RollUpToOrderAsync(string chargeId, int documentNumber, string currentUser)
    {
        List<QcOrderDB> orders = await beasContext.QcOrders
            .Where(o => o.ChargeId == chargeId && o.DocumentNumber == documentNumber)
            .ToListAsync();
        // The roll-up needs exactly one order. With none, or with a duplicated key, it returns
        // without an error.
        if (orders.Count != 1)
            return null;

        QcOrderDB order = orders[0];
        QcInspectionPlanDB plan = await beasContext.QcInspectionPlans
            .AsNoTracking()
            .FirstOrDefaultAsync(p => p.ItemCode == order.InspectionOrder && p.CustomerId == "");

        QcOrderRollUpResult rollUp = await QcOrderReleaseRollUp.ApplyAsync(beasContext, order, plan, currentUser, DateTime.Now);
        await beasContext.SaveChangesAsync();

        return await QcOrderBatchRelease.RunAsync(beasContext, batchOptions, order, rollUp, currentUser);
    }

    /// <summary>Whether the sample qualifies for its first release: every relevant position
    /// is OK and released, no position carries a release-blocking reason and, when the plan
    /// makes it mandatory, every relevant position has a valuation.</summary>
    private async Task<bool> QualifiesForFirstReleaseAsync(string chargeId, int documentNumber, string nodeId, bool valuationMandatory)
    {
        List<QcOrderLineDB> lines = await beasContext.QcOrderLines
            .Where(l => l.ChargeId == chargeId && l.DocumentNumber == documentNumber && l.NodeId == nodeId)
            .ToListAsync();

        // A null Relevant flag counts as relevant.
        List<QcOrderLineDB> relevant = lines.Where(l => (l.Relevant ?? "J") == "J").ToList();
        // A sample with no relevant position never qualifies, so it is not released automatically.
        if (relevant.Count == 0)
            return false;

        if (relevant.Any(l => (l.Ok ?? "N") != "J" || (l.Release ?? 0) == 0))
            return false;

        // A blocking reason on any position, relevant or not, stops the release.
        List<string> blockReasonIds = lines
            .Select(l => (l.BlockReasonId ?? "").Trim())
            .Where(id => id != "")
            .Distinct()
            .ToList();
        if (blockReasonIds.Count > 0 && await beasContext.QcBlockageReasons
                .AnyAsync(r => blockReasonIds.Contains(r.Code.Trim()) && r.ReleaseBlock > 0))
            return false;

        if (valuationMandatory && relevant.Any(l => string.IsNullOrWhiteSpace(l.ValuationId)))
            return false;

        return true;
    }

    /// <summary>The release settings of the order's general inspection plan, or null.</summary>
    private Task<PlanReleaseSettings> GetPlanReleaseSettingsAsync(string chargeId, int documentNumber)
    {
        return (from h in beasContext.QcOrders
                join p in beasContext.QcInspectionPlans on h.InspectionOrder equals p.ItemCode
                where h.ChargeId == chargeId && h.DocumentNumber == documentNumber && p.CustomerId == ""
                select new PlanReleaseSettings(p.MeasuringRelease, p.MeasuringEvaluationMandatory))
            .FirstOrDefaultAsync();
    }

    /// <summary>Whether the order's general inspection plan requires an electronic
    /// signature for the measuring release.</summary>
    private Task<bool> RequiresESignatureAsync(string chargeId, int documentNumber)
    {
        return (from h in beasContext.QcOrders
                join p in beasContext.QcInspectionPlans on h.InspectionOrder equals p.ItemCode
                where h.ChargeId == chargeId && h.DocumentNumber == documentNumber && p.CustomerId == ""
                select p)
            .AnyAsync(p => p.MeasuringESignature > 0);
    }

    /// <summary>Makes sure the order and the sample still accept values and returns the
    /// sample, or null when there is none.</summary>
    private async Task<QcOrderMeasurementDB> EnsureOpenForEntryAsync(string chargeId, int documentNumber, string nodeId)
    {
        // A closed order can no longer receive values.
        if (await beasContext.QcOrders.AnyAsync(o => o.ChargeId == chargeId &&
                o.DocumentNumber == documentNumber &&
                (o.ClosedFlag == "J" || o.ClosedFlag == "Y")))
            throw new InvalidOperationException("This QC order is closed — values can no longer be entered.");

        // A released order is read-only.
        if (await beasContext.QcOrders.AnyAsync(o => o.ChargeId == chargeId &&
                o.DocumentNumber == documentNumber && o.Release >= 1))
            throw new InvalidOperationException("This QC order is released — values can no longer be entered.");

        QcOrderMeasurementDB sample = await beasContext.QcOrderMeasurements.FirstOrDefaultAsync(m =>
            m.ChargeId == chargeId && m.DocumentNumber == documentNumber && m.NodeId == nodeId);

        // A missing sample still lets values in; the roll-up is then skipped.
        if (IsSampleReleased(sample))
            throw new InvalidOperationException("This sample is released — values can no longer be entered.");

        return sample;
    }

    /// <summary>Judges a value against the position's limits, all rounded to the decimals
    /// of the position's unit. A missing maximum counts as 999999; when both limits are
    /// zero, the maximum becomes 9999999.</summary>
    private async Task<string> JudgeAsync(QcOrderLineDB line, decimal value)
    {
        int decimals = await GetUnitDecimalsAsync(line.UnitOfMeasure);
        // The value, the minimum and the maximum are rounded to the same decimals before
        // comparing. Example: with 2 decimals, 10.004 becomes 10.00 and passes a maximum of 10.00,
        // while 10.005 rounds away from zero to 10.01 and fails.
        decimal measured = Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        decimal min = Math.Round(line.MinValue ?? 0, decimals, MidpointRounding.AwayFromZero);
        // A null maximum falls back to 999999, so a position with only a minimum still has an
        // upper bound.
        decimal max = Math.Round(line.MaxValue ?? DefaultMaxValue, decimals, MidpointRounding.AwayFromZero);
        // Both limits rounding to zero is treated as an unbounded upper limit, so such a position
        // judges OK for any value of zero or more. Example: min 0, max 0 gives the range 0 to
        // 9999999.
        if (min == 0 && max == 0)
            max = NoToleranceLimitsMaxValue;
        return measured >= min && measured <= max ? "J" : "N";
    }

    /// <summary>A sample counts as released from release value 1 upward. A missing sample
    /// counts as unreleased.</summary>
    private static bool IsSampleReleased(QcOrderMeasurementDB sample)
        => (sample?.Release ?? 0) >= 1;

    /// <summary>A position is locked when it is released and not set to automatic release.</summary>
    private static bool IsPositionLocked(QcOrderLineDB line)
        => (line.Release ?? 0) > 0 && (line.ReleaseAutomatic ?? 0) == 0;

    /// <summary>Whether the position is released automatically while its result is OK.</summary>
    private static bool HoldsAutomaticRelease(QcOrderLineDB line)
        => (line.ReleaseAutomatic ?? 0) > 0 && line.Ok == "J";

    /// <summary>The decimal places of the unit of measure, clamped to 0–28. Without a unit,
    /// or for an unknown one, six decimals apply.</summary>
    private async Task<int> GetUnitDecimalsAsync(string unitOfMeasure)
    {
        if (string.IsNullOrWhiteSpace(unitOfMeasure))
            return DefaultUnitDecimals;
        string unit = unitOfMeasure.Trim();

        decimal? decimals = await beasContext.UnitsOfMeasureBeas
            .Where(u => u.UomCode.Trim() == unit)
            .Select(u => u.Decimals)
            .FirstOrDefaultAsync();

        // Decimal places above 28 are clamped because Math.Round on decimal accepts only 0 to 28
        // digits, and a negative value would throw. A unit code that is not found also yields null
        // here and falls back to six decimals.
        return !decimals.HasValue ? DefaultUnitDecimals : Math.Clamp((int)decimals.Value, 0, 28);
    }

    /// <summary>
    /// Whether the position's block reason prevents a release. False for a position
    /// without a block reason or with an unknown one.
    /// </summary>
    private async Task<bool> HasReleaseBlockingReasonAsync(QcOrderLineDB line)
    {
        if (string.IsNullOrWhiteSpace(line.BlockReasonId))
            return false;
        string reasonId = line.BlockReasonId.Trim();

        return await beasContext.QcBlockageReasons
            .AnyAsync(r => r.Code.Trim() == reasonId && r.ReleaseBlock > 0);
    }

    /// <summary>
    /// The four-eyes test: the person stamped on the measurement is matched against the
    /// releasing person's ID and against the current user.
    /// </summary>
    private static bool WasMeasuredBy(QcOrderLineDB line, QcOrderPersonName.QcPerson person, string currentUser)
    {
        string measurementPerson = (line.MeasurementPersonId ?? "").Trim();
        return string.Equals(measurementPerson, Fit(person.Id, PersonIdLength), StringComparison.OrdinalIgnoreCase)
            || string.Equals(measurementPerson, Fit(currentUser, PersonIdLength), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Truncates a value to its column length.</summary>
    private static string Fit(string value, int length)
        => value.Length <= length ? value : value.Substring(0, length);

    /// <summary>Stamps a release on the position.</summary>
    private static void StampRelease(QcOrderLineDB line, QcOrderPersonName.QcPerson person)
    {
        line.Release = 1;
        line.ReleasePersonId = Fit(person.Id, PersonIdLength);
        line.ReleasePersonName = Fit(person.Name, PersonNameLength);
        line.ReleaseStationId = WebStationId;
        line.ReleaseDate = DateTime.Now;
    }

    /// <summary>Takes the release back from the position.</summary>
    private static void ClearRelease(QcOrderLineDB line)
    {
        line.Release = 0;
        line.ReleasePersonId = null;
        line.ReleasePersonName = null;
        line.ReleaseStationId = null;
        line.ReleaseDate = null;
    }

    private static readonly decimal DefaultMaxValue = 999_999m;
    private static readonly decimal NoToleranceLimitsMaxValue = 9_999_999m;
}
