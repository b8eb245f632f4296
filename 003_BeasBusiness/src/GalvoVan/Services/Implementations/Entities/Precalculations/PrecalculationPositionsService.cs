/*
 * Reads and edits single lines of a precalculation structure, mapping each row to a general
 * position, a cost line or an operation line DTO. Reads use untracked queries keyed by
 * precalculation id and BuchnrId. The general read also looks up a manufacturer name and a unit
 * group code, and the cost read adds dropdown choices and a flag taken from a system setting.
 * Updates load the tracked row, validate the DTO, copy its fields onto the row, stamp revision and
 * user, then call SaveAndCalculateAsync and re-read the line so the caller gets recalculated
 * values.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Others.Shared.Translation;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

/// <summary>
/// Position lines of the precalculation.
/// <para>
/// Resolves master data to their user facing value, validates the edited row,
/// applies it and recalculates.
/// </para>
/// </summary>
public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PrecalculationPositionsService"/> class.
    /// </summary>
    public PrecalculationPositionsService(
        BeasDbContext beasContext,
        IPrecalculationEngine engine,
        IPrecalculationCalculator calculator,
        ISystemSettingsRepository settingsService,
        IUnitsOfMeasureRepository unitsOfMeasure,
        ISapItemPriceService? itemPrices = null,
        IDesktopDictionaryProvider? dictionary = null)
    {
        this.beasContext = beasContext;
        this.engine = engine;
        this.calculator = calculator;
        this.settingsService = settingsService;
        this.unitsOfMeasure = unitsOfMeasure;
        this.itemPrices = itemPrices;
        this.dictionary = dictionary;
    }

    /// <inheritdoc/>
    public async Task<PrecalculationPositionDto?> GetAsync(int precalculationId, int lineId, CancellationToken ct = default)
    {
        // The row is read untracked, so changes to it are never saved. FirstOrDefaultAsync yields
        // null when no line matches both ids.
        var line = await beasContext.PrecalculationStructures.AsNoTracking()
            .FirstOrDefaultAsync(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId, ct);

        if (line == null)
        {
            return null;
        }

        var dto = ToDto(line);
        await FillMasterDataNamesAsync(dto, ct);

        return dto;
    }

    private async Task FillMasterDataNamesAsync(PrecalculationPositionDto dto, CancellationToken ct)
    {
        // The manufacturer code is compared as a short, so only values 1 to 32767 are looked up.
        // Null, zero, negative or larger values leave ManufacturerName as ToDto set it.
        if (dto.Manufacturer is > 0 and <= short.MaxValue)
        {
            var code = (short)dto.Manufacturer!.Value;
            // The name is trimmed, and it becomes null when no manufacturer has the code.
            dto.ManufacturerName = (await beasContext.Manufacturers.AsNoTracking()
                .Where(x => x.Code == code)
                .Select(x => x.ManufacturerName)
                .FirstOrDefaultAsync(ct))?.Trim();
        }

        if (dto.UnitGroup != null)
        {
            // A unit group of 0 is looked up as -1, so it resolves only if a group is stored under
            // entry -1. Otherwise UnitGroupCode becomes null.
            var group = dto.UnitGroup.Value == 0 ? -1 : dto.UnitGroup.Value;
            dto.UnitGroupCode = (await beasContext.UomGroups.AsNoTracking()
                .Where(x => x.UgpEntry == group)
                .Select(x => x.UgpCode)
                .FirstOrDefaultAsync(ct))?.Trim();
        }
    }

    /// <inheritdoc/>
    public async Task<PrecalculationPositionDto?> GetRootAsync(int precalculationId, CancellationToken ct = default)
    {
        // The root is the line of type 100; when several are marked, the lowest BuchnrId wins.
        var root = await PrecalculationRootLine.FindAsync(beasContext, precalculationId, ct);

        // Delegating to GetAsync gives the root line the same master data filling as any other
        // line. The result is null when no root line exists.
        return root == null ? null : await GetAsync(precalculationId, root.BuchnrId, ct);
    }

    // ── overheads and surcharges ─────────────────────────────────────────

    /// <inheritdoc/>
    public async Task<PrecalculationCostPositionDto?> GetCostAsync(int precalculationId, int lineId, CancellationToken ct = default)
    {
        var line = await beasContext.PrecalculationStructures.AsNoTracking()
            .FirstOrDefaultAsync(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId, ct);

        // A missing line and a line that is not a cost line both return null, so callers cannot
        // tell the two cases apart.
        if (line == null || !IsCostLine(line.LineType))
        {
            return null;
        }

        var dto = await WithCostSetupAsync(ToCostDto(line), ct);

        // On a sales price line the price comes from the header's Price1, not from the line. A
        // null Price1 or a missing header both give 0.
        if (line.LineType == SalesPriceLine)
        {
            dto.SalesPrice = await beasContext.Precalculations.AsNoTracking()
                .Where(x => x.Id == precalculationId)
                .Select(x => x.Price1)
                .FirstOrDefaultAsync(ct) ?? 0;
        }

        return dto;
    }

    /// <summary>
    /// Writes the entered price to the tracked header (Price1, and Price2..4 for a single-price
    /// schema); SaveAndCalculateAsync saves it together with the line.
    /// </summary>
    private async Task ApplyEnteredSalesPriceAsync(int precalculationId, decimal salesPrice, CancellationToken ct)
    {
        await ApplyScalePricesAsync(precalculationId, salesPrice, ct);
    }

    private async Task<PrecalculationCostPositionDto> WithCostSetupAsync(PrecalculationCostPositionDto dto, CancellationToken ct)
    {
        const long sumFlagB = 0x800;
        // SumFlag is stored as text, parsed as an invariant float, rounded to a long and tested
        // for bit 0x800. For example, "2048" gives true and "2047" gives false. A missing or
        // unparseable setting gives false.
        dto.SumMarginalWithoutResource =
            (await settingsService.GetMapAsync(["SumFlag"], null)).TryGetValue("SumFlag", out var sumFlag) &&
            double.TryParse(sumFlag, global::System.Globalization.NumberStyles.Float, global::System.Globalization.CultureInfo.InvariantCulture, out var flags) &&
            ((long)Math.Round(flags) & sumFlagB) == sumFlagB;

        // The units of measure, the time types (cost type of a line) and the calculation scripts
        // (reference Script) are offered as the line's choices.
        var units = await unitsOfMeasure.Get().Select(x => x.UomCode).ToListAsync(ct);

        // Value keeps the code exactly as stored so it matches the line's column, while Label is
        // trimmed for display.
        dto.Units = units.Select(x => new PrecalculationCostDropdownDto { Value = x, Label = x.Trim() }).ToList();
        // Time types are sorted by code, and a type without a description is labelled with its
        // code.
        dto.TimeTypes = await beasContext.TimeTypes.AsNoTracking().OrderBy(x => x.Code)
            .Select(x => new PrecalculationCostDropdownDto { Value = x.Code, Label = x.Description ?? x.Code }).ToListAsync(ct);
        // Script ids become strings for the dropdown. A script without a description gets an empty
        // label.
        dto.ExtendedScripts = await beasContext.CalculationScripts.AsNoTracking().OrderBy(x => x.ScriptId)
            .Select(x => new PrecalculationCostDropdownDto { Value = x.ScriptId.ToString(), Label = x.Description ?? "" }).ToListAsync(ct);

        return dto;
    }

        /// <summary>
        /// The row is loaded with tracking, so every assignment below is written by
        /// SaveAndCalculateAsync. A missing line throws KeyNotFoundException, and a line that is
        /// not a cost line throws ValidationException.
        /// </summary>
        public async Task<PrecalculationCostPositionDto> UpdateCostAsync(int precalculationId, int lineId, PrecalculationCostPositionDto dto, string? currentUser, CancellationToken ct)
        {
            var line = await beasContext.PrecalculationStructures
                .FirstOrDefaultAsync(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId, ct)
                ?? throw new KeyNotFoundException($"Line {lineId} of precalculation {precalculationId} not found.");
            if (!IsCostLine(line.LineType)) throw new ValidationException("Only cost lines can be edited here.");

            // Validation runs before any column is assigned. The null-forgiving Value is reached
            // only for a non-null type, because IsCostLine is false for null.
            ValidateCost(dto, line.LineType!.Value);
            line.Description = dto.Description;
            // The cost element reference is written only on a cost element (2) line.
            if (line.LineType == SurchargeLine) line.CostElementKind = Blank(dto.RefersTo);
            line.CostArea = dto.SurchargeTo;
            // Several columns are reused here: Reference goes to LotCount, PercentRefersTo to
            // WaitTime, and the two flags to TransportPriceA and ExternalPricePer. ToCostDto reads
            // them back from the same columns, so both places must change together.
            line.LotCount = dto.Reference is { } lc ? lc : null;
            line.TimeTypeId = Blank(dto.TimeType);
            // ShowTime is stored as "J" or "N". ToCostDto treats only "J" as true.
            line.ActiveFormula = dto.ShowTime ? "J" : "N";
            line.MarginalCostSurchargePercent = dto.MarginalCostPercent;
            line.FullCostSurchargePercent = dto.FullCostPercent;
            line.TransportPriceA = dto.PercentRefersToResult ? 1 : 0;
            line.MarginalCostValue = dto.MarginalCostValue;
            line.FullCostValue = dto.FullCostValue;
            line.MarginalCostPerUnit = dto.MarginalCostPerUnit;
            line.FullCostPerUnit = dto.FullCostPerUnit;
            line.WaitTime = dto.PercentRefersTo is { } prt ? prt : null;
            line.ExternalPricePer = dto.MarginalToFixedCost ? 1 : 0;
            line.TypeUser6 = Blank(dto.SaveAs);

            // Reference = Script on a cost element line links the line to a calculation script.
            if (line.LineType == SurchargeLine && dto.Reference == ScriptReference)
            {
                // If the script check fails, the exception is thrown before SaveAndCalculateAsync
                // runs, so this call saves nothing.
                var scriptId = dto.ScriptId;
                // HasValue — a script id of 0 is valid.
                if (!scriptId.HasValue || !await beasContext.CalculationScripts.AnyAsync(x => x.ScriptId == scriptId.Value, ct))
                    throw new ValidationException("A cost line with the reference Script needs an existing calculation script.");
                // CostExtended holds the script id, and ToCostDto returns it as ScriptId.
                line.CostExtended = scriptId.Value;
            }

            // An entered sales price on a 210 line is applied before the save so the recalculation sees it.
            if (line.LineType == SalesPriceLine && dto.SalesPrice is { } sp)
                await ApplyEnteredSalesPriceAsync(precalculationId, sp, ct);

            line.TypeUser1 = Blank(dto.AccountMarginal);
            line.TypeUser2 = Blank(dto.AccountFixed);
            line.TypeUser3 = Blank(dto.AccountFull);
            line.TypeUser5 = Blank(dto.AccountTo);
            line.TypeUser4 = Blank(dto.AccountWip);
            line.ActiveValue1 = dto.ValuateInPrecalculation ? 1 : 0;
            line.ActiveValue2 = dto.ValuateInPostCalculation ? 1 : 0;
            await StampChildSaveAsync(line, dto.Revision, currentUser, ct);
            line.Udf1 = Blank(dto.Udf1);
            line.Udf2 = Blank(dto.Udf2);
            line.Udf3 = Blank(dto.Udf3);
            line.Udf4 = Blank(dto.Udf4);

            // The save writes the line together with any header prices changed by
            // ApplyEnteredSalesPriceAsync, then recalculates.
            await SaveAndCalculateAsync(precalculationId, ct);
            // Re-read the just-saved line so the response carries its recomputed values.
            return await GetCostAsync(precalculationId, lineId, ct);
        }

    /// <summary>
    /// A type counts as a cost line when it equals SurchargeLine or lies in 200 to 299. For
    /// example, 210 is a cost line, while 300 and null are not.
    /// </summary>
    private static bool IsCostLine(short? lineType) => lineType == SurchargeLine || (lineType is >= 200 and < 300);

    private static void ValidateCost(PrecalculationCostPositionDto dto, short lineType)
    {
        // Every failed check is collected first, so one ValidationException reports all problems,
        // joined by spaces.
        var errors = new List<string>();

        // A null Reference skips this check, as it does the sales price basis check below.
        if (lineType == SurchargeLine && dto.Reference is { } surcharge && !SurchargeReferences.Contains(surcharge))
        {
            errors.Add($"Unknown reference {surcharge}.");
        }

        if (lineType == SalesPriceLine && dto.Reference is { } basis && !SalesPriceReferences.Contains(basis))
        {
            errors.Add($"Unknown contribution margin basis {basis}.");
        }

        // The allowed values are compared case-sensitively, so "BVK" is rejected while null or ""
        // pass.
        if (lineType == SalesPriceLine && dto.TimeType is not (null or "" or "bgk" or "bvk"))
        {
            errors.Add("The sales price default is bvk (gross full cost) or bgk (gross marginal cost).");
        }

        // A null SalesPrice compares false with 0 and passes.
        if (lineType == SalesPriceLine && dto.SalesPrice < 0)
        {
            errors.Add("The sales price must not be negative.");
        }

        (string? Value, int Length, string Name)[] limits =
        {
            (dto.RefersTo, 1, "Refers to"),
            (dto.TimeType, 20, "Cost type"),
            (dto.SaveAs, 30, "Save value as"),
            (dto.AccountMarginal, 30, "Marginal cost account"),
            (dto.AccountFixed, 30, "Fixed cost account"),
            (dto.AccountFull, 30, "Full cost account"),
            (dto.AccountTo, 30, "Account to"),
            (dto.AccountWip, 30, "WIP account"),
            (dto.Udf1, 100, "UDF 1"),
            (dto.Udf2, 100, "UDF 2"),
            (dto.Udf3, 100, "UDF 3"),
            (dto.Udf4, 100, "UDF 4"),
        };

        // Lengths are checked on the untrimmed values, and null passes. For example, RefersTo "AB"
        // has length 2, which exceeds 1 and fails.
        foreach (var (value, length, name) in limits)
        {
            if (value?.Length > length)
            {
                errors.Add($"{name} must not exceed {length} characters.");
            }
        }

        if (errors.Count > 0)
        {
            throw new ValidationException(string.Join(" ", errors));
        }
    }

    /// <summary>
    /// This mirrors the column mapping in UpdateCostAsync. RefersTo, TimeType, SaveAs and AccountTo
    /// are trimmed, while the other account and UDF fields are returned as stored. ResultValue and
    /// ResultValueMarginal come from the schema value columns and are never written by
    /// UpdateCostAsync.
    /// </summary>
    private static PrecalculationCostPositionDto ToCostDto(PrecalculationStructureDB x) => new()
    {
        PrecalculationId = x.PrecalculationId,
        LineId = x.BuchnrId,
        Description = x.Description,

        Type = x.LineType,
        RefersTo = x.CostElementKind?.Trim(),
        SurchargeTo = x.CostArea,
        Reference = (int?)x.LotCount,
        TimeType = x.TimeTypeId?.Trim(),
        ShowTime = x.ActiveFormula == "J",
        ScriptId = x.CostExtended,

        MarginalCostPercent = x.MarginalCostSurchargePercent,
        FullCostPercent = x.FullCostSurchargePercent,
        PercentRefersToResult = x.TransportPriceA == 1,

        MarginalCostValue = x.MarginalCostValue,
        FullCostValue = x.FullCostValue,
        MarginalCostPerUnit = x.MarginalCostPerUnit,
        FullCostPerUnit = x.FullCostPerUnit,
        PercentRefersTo = (int?)x.WaitTime,
        MarginalToFixedCost = x.ExternalPricePer == 1,

        SaveAs = x.TypeUser6?.Trim(),
        AccountMarginal = x.TypeUser1,
        AccountFixed = x.TypeUser2,
        AccountFull = x.TypeUser3,
        AccountTo = x.TypeUser5?.Trim(),
        AccountWip = x.TypeUser4,
        ValuateInPrecalculation = x.ActiveValue1 == 1,
        ValuateInPostCalculation = x.ActiveValue2 == 1,

        Revision = x.Revision,
        Udf1 = x.Udf1,
        Udf2 = x.Udf2,
        Udf3 = x.Udf3,
        Udf4 = x.Udf4,

        ResultValue = x.SchemaValue,
        ResultValueMarginal = x.SchemaValueMarginal,
    };

    /// <inheritdoc/>
    public async Task<PrecalculationOperationPositionDto?> GetOperationAsync(int precalculationId, int lineId, CancellationToken ct = default)
    {
        var line = await beasContext.PrecalculationStructures.AsNoTracking()
            .FirstOrDefaultAsync(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId, ct);

        if (line == null)
        {
            return null;
        }

        // The line type is not checked on reading, so any existing line is returned in the
        // operation shape.
        return ToOperationDto(line);
    }

    // Updates an operation line in place.
    /// <inheritdoc/>
    public async Task<PrecalculationOperationPositionDto?> UpdateOperationAsync(
        int precalculationId,
        int lineId,
        PrecalculationOperationPositionDto dto,
        string? currentUser = null,
        CancellationToken ct = default)
    {
        // The row is tracked, so SaveAndCalculateAsync saves all the assignments below. Only lines
        // of OperationLine type pass the check that follows.
        var line = await beasContext.PrecalculationStructures
            .FirstOrDefaultAsync(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId, ct)
            ?? throw new KeyNotFoundException($"Line {lineId} of precalculation {precalculationId} not found.");

        if (line.LineType != OperationLine)
        {
            throw new ValidationException("Only operation lines can be edited here.");
        }

        // Validation runs before ApplyOperationRates and the other assignments, so a rejected DTO
        // leaves the row unchanged.
        ValidateOperation(dto, line);
        ApplyOperationRates(dto, line);
        line.PositionText = dto.PositionText.Trim();
        line.OperationType = Blank(dto.OperationType);
        line.Description = dto.Description;
        line.Info = Blank(dto.Instructions);
        // Mandatory stamping is stored as "J" or "N".
        line.TimeRecording = dto.StampingMandatory ? "J" : "N";
        await StampChildSaveAsync(line, dto.Revision, currentUser, ct);

        line.SetupTimeTotal = dto.SetupTimeCalculation;
        line.SetupTime = dto.SetupTimeCapacity;
        line.SetupTimeTypeId = Blank(dto.SetupTimeType);
        line.ProcessTime = dto.UnitTime;
        line.TimeTypeId = Blank(dto.UnitTimeType);
        line.IdleTime = dto.AuxiliaryTime;
        line.IdleTimeTypeId = Blank(dto.AuxiliaryTimeType);
        // The column names do not match the DTO names: MainTime goes to AuxiliaryTime,
        // AuxiliaryTime goes to IdleTime, and IdleTime goes to WaitTime further down.
        line.AuxiliaryTime = dto.MainTime;
        line.AuxiliaryTimeTypeId = Blank(dto.MainTimeType);

        // The test is != false, so both true and null take this branch. The number of cost
        // elements then decides which times are kept. With CostElements 2, the main time
        // (AuxiliaryTime column) is zeroed and IdleTime is kept. A null count becomes 0 and zeroes
        // both.
        if (await TimesSummedPerTypeAsync(ct) != false)
        {
            line.CostExtended = dto.CostElements ?? 0;

            if (line.CostExtended < 3)
            {
                line.AuxiliaryTime = 0;
            }

            if (line.CostExtended < 2)
            {
                line.IdleTime = 0;
            }
        }
        else
        {
            // When times are not summed per type, the count is reset to 0, but the entered times
            // are kept.
            line.CostExtended = 0;
        }

        // The first six flags are replaced; any further flags are kept.
        line.Flags = new string(new[]
            {
                dto.InvisibleInPrecalculation,
                dto.ValueOnlyInPrecalculation,
                dto.BlockLogin,
                dto.BlockClosingWithLessQuantity,
                dto.InvisibleInPostCalculation,
                !dto.ResourceOptimization,
            }.Select(f => f ? '1' : '0').ToArray())
            + (line.Flags?.Length > 6 ? line.Flags[6..] : string.Empty);

        line.ActiveFormula = Blank(dto.ActiveCondition);
        // The from-quantity is kept only for conditions G, K and Z, and the to-quantity only for
        // Z. For example, condition "G" with 10 and 50 stores 10 and clears the to-quantity, and
        // any other condition clears both.
        line.ActiveValue1 = dto.ActiveCondition is "G" or "K" or "Z" ? dto.ActiveQuantityFrom : null;
        line.ActiveValue2 = dto.ActiveCondition == "Z" ? dto.ActiveQuantityTo : null;
        // SlaveOf is stored in the Dimension1 column as a decimal.
        line.Dimension1 = dto.SlaveOf == null ? null : (decimal?)dto.SlaveOf;
        line.PersonnelTimeTypeId = Blank(dto.PersonnelCostType);
        line.OperationQuantityPer = dto.TimesPer;
        line.OperationTimePer = dto.TimeUnit;
        line.MultiMachineAssignment = Blank(dto.ResourceAssignment);
        line.MultiMachineAssignmentCount = dto.ResourceAssignmentCount;
        line.UseFactor = dto.UtilizationFactor;
        line.Count = dto.WorkSteps;
        line.WaitTime = dto.IdleTime;
        line.TransitionTimeType = dto.OverlapLimit;
        line.ScrapFactorPercent = dto.ScrapFactor;
        line.QcId = Blank(dto.QcInspectionPlan);

        line.LotCount = dto.LaborTickets;
        // Only an explicit false makes the line inactive. Null or true store 1, and
        // PersonnelCostActive below follows the same rule.
        line.Active = (short)(dto.Active == false ? 0 : 1);
        line.ValidFrom = dto.ValidFrom;
        line.ValidTo = dto.ValidTo;
        line.Scrap = dto.MaterialScrapPercent;
        line.InputQuantity = dto.AllowancePercent;
        line.InputFactor = dto.RecoveryPercent;
        line.PerformanceRate = dto.PerformanceRatePercent;
        line.Unit = Blank(dto.ReportUnit);
        line.UnitConversion = dto.ReportFactor;
        line.PersonnelCostActive = dto.PersonnelCostSeparately == false ? 0 : 1;
        line.ItemBitmapName = Blank(dto.Image);
        line.ColorId = dto.Color;

        line.Udf1 = Blank(dto.Udf1);
        line.Udf2 = Blank(dto.Udf2);
        line.Udf3 = Blank(dto.Udf3);
        line.Udf4 = Blank(dto.Udf4);

        line.CardCode = Blank(dto.SupplierCode);
        line.MatchCode = Blank(dto.ExternalItem);
        line.ExternalPrice = dto.ExternalPrice;
        line.ExternalPricePer = dto.PriceFactor;
        line.ExternalMinPrice = dto.MinimumPrice;
        line.TransportPrice = dto.TransportPrice;
        line.TransportPriceA = dto.TransportLotSize;
        line.ExternalCurrency = Blank(dto.Currency);
        line.WhsCode = Blank(dto.WarehouseCode);
        // Cleared scale quantities and prices are stored as 0, not null.
        line.ScaleQuantity1 = dto.ScaleQuantity1 ?? 0;
        line.ScaleQuantity2 = dto.ScaleQuantity2 ?? 0;
        line.ScaleQuantity3 = dto.ScaleQuantity3 ?? 0;
        line.ScaleQuantity4 = dto.ScaleQuantity4 ?? 0;
        line.ScalePrice1 = dto.ScalePrice1 ?? 0;
        line.ScalePrice2 = dto.ScalePrice2 ?? 0;
        // Scale prices 3 and 4 are kept in the schema value columns that ToCostDto exposes as
        // ResultValue and ResultValueMarginal.
        line.SchemaValue = dto.ScalePrice3 ?? 0;
        line.SchemaValueMarginal = dto.ScalePrice4 ?? 0;
        line.Milestone = Blank(dto.Milestone);

        // A null or empty variant definition keeps the stored one, so this method cannot clear it.
        if (!string.IsNullOrEmpty(dto.VariantDefinition))
        {
            line.ShortVariantDefinition = dto.VariantDefinition;
        }

        await SaveAndCalculateAsync(precalculationId, ct);

        // The line is re-read after the recalculation so the response carries the stored and
        // recomputed values.
        return await GetOperationAsync(precalculationId, lineId, ct);
    }

    // A cleared rate becomes 0 where a value was stored before, otherwise it stays empty.
    private static void ApplyOperationRates(PrecalculationOperationPositionDto dto, PrecalculationStructureDB line)
    {
        // Each entry in OperationRates supplies Stored, Sent and Store accessors for one rate
        // column. For example, if 12.5 is stored and null is sent, the column becomes 0. If
        // nothing is stored and null is sent, it stays null, and a sent value of 8 is stored as 8.
        foreach (var rate in OperationRates)
        {
            var stored = rate.Stored(line);
            decimal? fallback = stored.HasValue ? 0m : null;
            rate.Store(line, rate.Sent(dto) ?? fallback);
        }
    }
}
