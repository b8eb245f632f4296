using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.UnitOfMeasure;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.UnitOfMeasure.UomConversion;
using BeasBusiness.Models.UnitOfMeasure.UomGroup;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Others.UnitsOfMeasure;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.UnitsOfMeasure;

public partial class UnitsOfMeasureService : IUnitsOfMeasureRepository
{
    private readonly BeasDbContext beasContext;
    // Unit handling is write-through: every mutation lands in the SAP B1 unit master first
    // (source of truth); the OtUnitOfMeasuremet mirror only carries the stored calculation parameters.
    private readonly ISapServiceLayerClient sapClient;

    // Default Decimals = DB DEFAULT 2.000000 in OtUnitsOfMeasurement.
    private static readonly decimal DefaultDecimals = 2m;

    // Material (UMP_MM) quantities are rounded to 7 decimals.
    private const int GroupQuantityDecimals = 7;

    // Formula (UMP_FM) quantities are rounded to 6 decimals.
    private const int FormulaQuantityDecimals = 6;

    // SAP Service Layer entity set of the unit master.
    private const string SapUnitOfMeasurements = "UnitOfMeasurements";

    public UnitsOfMeasureService(BeasDbContext beasContext, ISapServiceLayerClient sapClient)
    {
        this.beasContext = beasContext;
        this.sapClient = sapClient;
    }

    // The whole unit set from SAP, enriched with the OtUnitOfMeasuremet calculation parameters.
    public IQueryable<UnitOfMeasureDto> Get() => WithBeasSettings(
        beasContext.UnitsOfMeasure.AsNoTracking());

    // UoM alternatives of an item: when the item has a unit group (OITM.UgpEntry), only the units
    // listed in that group's lines; otherwise the whole unit set.
    public IQueryable<UnitOfMeasureDto> GetByItem(string itemCode)
    {
        // A missing item and an item with no unit group both end up as -1, and the whole unit set
        // is returned.
        var itemUgp = beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode).Select(i => i.UoMGroupEntry).FirstOrDefault() ?? -1;

        var sapSet = beasContext.UnitsOfMeasure.AsNoTracking();
        if (itemUgp != -1)
        {
            // This is a correlated EXISTS over the group lines, so the result stays an IQueryable
            // and is filtered in the database.
            sapSet = sapSet.Where(u => beasContext.UomGroupLines
                    .Any(g => g.UgpEntry == itemUgp && g.UomEntry == u.UomEntry));
        }

        return WithBeasSettings(sapSet);
    }

    // Key lookup: the code is the identifier.
    public Task<UnitOfMeasureDto?> GetByKeyAsync(string uomCode)
        => Get().FirstOrDefaultAsync(x => x.UomCode == uomCode);

    /// <summary>
    /// Creates a unit: the SAP B1 unit master first (AlreadyExistsException when the code already
    /// exists there), then the OtUnitOfMeasuremet mirror. A SapServiceLayerException propagates so
    /// no mirror row is written unless SAP succeeded.
    /// </summary>
    public async Task<UnitOfMeasureDto> CreateAsync(UnitOfMeasureDto dto, string currentUser)
    {
        var uomCode = dto.UomCode.Trim();
        var upperCode = uomCode.ToUpper();

        // Pre-check A: already registered in B1 → conflict (no write attempt, no mirror row).
        bool existsInSap = await beasContext.UnitsOfMeasure
            .AnyAsync(x => x.UomCode.ToUpper() == upperCode);
        if (existsInSap) throw new AlreadyExistsException("UNIT_OF_MEASURE", uomCode);

        // Orphan attach (delete → re-create): a mirror row left behind for the same code is re-used,
        // keeping its CreatedX columns and avoiding a PK violation. Any other matching mirror row means AlreadyExists.
        var mirrorRows = await beasContext.UnitsOfMeasureBeas
            .Where(x => x.UomCode.ToUpper() == upperCode).ToListAsync();
        // The upper-cased query finds every case variant; only a row whose trimmed code equals the
        // trimmed input exactly is re-used. A row that differs only in case or padding makes the
        // create a conflict.
        var orphan = mirrorRows.FirstOrDefault(x => x.UomCode.Trim() == uomCode);
        if (orphan is null && mirrorRows.Count > 0)
            throw new AlreadyExistsException("UNIT_OF_MEASURE", uomCode);

        // Unit-of-measure invariants. MUST run before any external write (SAP first, mirror second)
        // so nothing half-commits.
        var domain = BuildDomain(uomCode, dto);
        domain.Validate();
        // A unit is written to SAP only after it passes Validate and only once the conflict checks
        // above have passed.
        await SaveSapUnitAsync(domain);

        var now = DateTime.Now;
        var row = UnitOfMeasureMapper.FromDomainToDb(domain);

        if (orphan is null)
        {
            row.CreatedTimestamp = now;
            row.CreatedUser = currentUser;
            row.ModifiedTimestamp = now;
            row.ModifiedUser = currentUser;
            // A fresh row takes both Created and Modified stamps from the same instant.
            beasContext.UnitsOfMeasureBeas.Add(row);
        }
        else
        {
            orphan.TextSingular = row.TextSingular;
            orphan.TextPlural = row.TextPlural;
            orphan.Decimals = row.Decimals;
            orphan.MrpRoundingType = row.MrpRoundingType;
            orphan.MrpRoundingDecimals = row.MrpRoundingDecimals;
            orphan.BomRoundingType = row.BomRoundingType;
            orphan.BomRoundingDecimals = row.BomRoundingDecimals;
            // The re-used orphan keeps its original CreatedTimestamp and CreatedUser; only the
            // modified stamp changes.
            orphan.ModifiedTimestamp = now;
            orphan.ModifiedUser = currentUser;
        }

        await beasContext.SaveChangesAsync();
        // The returned unit is read back through Get, so it reflects SAP plus the mirror settings
        // rather than the input dto.
        return await Get().FirstAsync(x => x.UomCode == uomCode);
    }

    /// <summary>
    /// Updates a unit: the SAP B1 unit master first (PATCH when the unit exists there; created when the
    /// mirror row lacks a SAP counterpart), then the OtUnitOfMeasuremet mirror (row created when missing).
    /// </summary>
    public async Task<UnitOfMeasureDto> UpdateAsync(string uomCode, UnitOfMeasureDto dto, string currentUser)
    {
        var trimmed = uomCode.Trim();
        var db = await beasContext.UnitsOfMeasureBeas.FirstOrDefaultAsync(x => x.UomCode == trimmed);

        // Update never creates a unit into existence: unknown from both sides is a 404.
        if (db is null && await FindSapUomEntryAsync(trimmed) is null)
            throw new EntityNotFoundException("UNIT_OF_MEASURE", trimmed);

        // Unit-of-measure invariants — guard before the SAP write.
        var domain = BuildDomain(trimmed, dto);
        domain.Validate();
        // The SAP write comes before the mirror change so that a SapServiceLayerException leaves
        // the mirror untouched. SAP and the mirror are not in one transaction, so a
        // SaveChangesAsync failure after this point leaves SAP already updated.
        await SaveSapUnitAsync(domain);

        var now = DateTime.Now;
        var incoming = UnitOfMeasureMapper.FromDomainToDb(domain);
        if (db is null)
        {
            incoming.CreatedTimestamp = now;
            incoming.CreatedUser = currentUser;
            db = incoming;
            beasContext.UnitsOfMeasureBeas.Add(db);
        }
        else
        {
            db.TextSingular = incoming.TextSingular;
            db.TextPlural = incoming.TextPlural;
            db.Decimals = incoming.Decimals;
            db.MrpRoundingType = incoming.MrpRoundingType;
            db.MrpRoundingDecimals = incoming.MrpRoundingDecimals;
            db.BomRoundingType = incoming.BomRoundingType;
            db.BomRoundingDecimals = incoming.BomRoundingDecimals;
        }

        // The modified stamp is set on both paths; on the create path the row has no Created
        // values until the lines above set them.
        db.ModifiedTimestamp = now;
        db.ModifiedUser = currentUser;
        await beasContext.SaveChangesAsync();
        return await Get().FirstAsync(x => x.UomCode == trimmed);
    }

    // Consumer dto → domain. Decimals default mirrors the DB DEFAULT 2.000000; a missing UomName
    // falls back to the code.
    private static UnitOfMeasureDomain BuildDomain(string uomCode, UnitOfMeasureDto dto)
    {
        var domain = UnitOfMeasureMapper.FromDtoToDomain(dto);

        domain.UomCode = uomCode;
        // A blank or whitespace name falls back to the already-trimmed code.
        domain.UomName = string.IsNullOrWhiteSpace(dto.UomName) ? uomCode : dto.UomName.Trim();
        domain.Decimals = dto.Decimals ?? DefaultDecimals;
        // Unset dimensions are sent to SAP as 0 rather than null.
        domain.Length1 ??= 0m;
        domain.Width1 ??= 0m;
        domain.Height1 ??= 0m;
        domain.Volume ??= 0m;
        domain.Weight1 ??= 0m;

        return domain;
    }

    // Upsert into the SAP B1 unit master (POST new / PATCH existing by UomEntry).
    // SapServiceLayerException (SAP-side rejection) is NOT caught here on purpose —
    // the whole create/update fails and no mirror row is written.
    private async Task SaveSapUnitAsync(UnitOfMeasureDomain domain)
    {
        var sapBody = UnitOfMeasureMapper.BuildSapSLRequest(domain);
        var uomEntry = await FindSapUomEntryAsync(domain.UomCode);

        if (uomEntry is null)
        {
            // No Code was found in SAP, so the unit is created there.
            await sapClient.PostAsync<Dictionary<string, object?>>(SapUnitOfMeasurements, sapBody);
        }
        else
        {
            // Code is the unit master's immutable record key: never PATCHed
            sapBody.Remove("Code");
            await sapClient.PatchAsync<Dictionary<string, object?>>(
                $"{SapUnitOfMeasurements}({uomEntry})", sapBody);
        }
    }

    // Resolves a unit code to its B1 UomEntry; null when the code is not registered in B1.
    private Task<int?> FindSapUomEntryAsync(string uomCode)
        => beasContext.UnitsOfMeasure.AsNoTracking()
            .Where(x => x.UomCode == uomCode).Select(x => (int?)x.UomEntry).FirstOrDefaultAsync();

    /// <summary>
    /// Converts a quantity between two units: by the OUGP unit group when a positive UgpEntry is supplied
    /// and the group covers the pair, otherwise by the formula catalogue. When neither defines the pair,
    /// the quantity is returned unconverted with Defined = false.
    /// </summary>
    public async Task<QtyConversionResult> QtyConversionAsync(QtyConversionRequest request)
    {
        var fromUom = (request.FromUom ?? string.Empty).Trim();
        var toUom = (request.ToUom ?? string.Empty).Trim();

        // Identity conversion (same unit, or nothing given): the quantity converts with factor 1
        if (fromUom.Length == 0 || toUom.Length == 0 || string.Equals(fromUom, toUom, StringComparison.OrdinalIgnoreCase))
            return Unconverted(request.Quantity);

        // Material factor (OUGP/UGP1): authoritative when the item's unit group defines the pair
        if (request.UgpEntry != null && request.UgpEntry > 0)
        {
            // The group is tried first; a null result falls through to the formula catalogue
            // rather than failing.
            var groupFactor = await UomGroupFactorAsync(fromUom, toUom, request.UgpEntry.Value);
            if (groupFactor != null)
                return Converted(groupFactor.Value, request.Quantity, GroupQuantityDecimals);
        }

        // Formula factor (beas catalogue): the pair uncovered by the group
        var formulaFactor = await BeasFormulaFactorAsync(fromUom, toUom, request);
        if (formulaFactor != null)
            return Converted(formulaFactor.Value, request.Quantity, FormulaQuantityDecimals);

        // Neither source defines the pair: the quantity comes back unchanged with factor 1 and
        // Defined set to false.
        var undefined = Unconverted(request.Quantity);
        undefined.Defined = false;
        return undefined;
    }

    private static QtyConversionResult Unconverted(decimal quantity)
        => new() { Factor = 1m, Quantity = quantity };

    // Applies the factor and rounds the converted quantity to the given decimals.
    private static QtyConversionResult Converted(decimal factor, decimal quantity, int decimals)
        => new() { Factor = factor, Quantity = decimal.Round(factor * quantity, decimals) };

    // Unit-group line projected with its unit code (OUGP/UGP1 unit-group model).
    private sealed class UomGroupRow
    {
        public required string Code { get; set; }
        public decimal? BaseQuantity { get; set; }
        public decimal? UnitQuantity { get; set; }
    }

    // Formula-catalogue row projected for in-memory matching.
    private sealed class UomFormulaRow
    {
        public required string FromUom { get; set; }
        public required string ToUom { get; set; }
        public required string Formula { get; set; }

        public bool Matches(string fromUom, string toUom) =>
            string.Equals(FromUom.Trim(), fromUom, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(ToUom.Trim(), toUom, StringComparison.OrdinalIgnoreCase);
    }

    // Material factor from the unit group: one side of the pair must be the group's base unit,
    // the other an alternative line of the group (UGP1).
    private async Task<decimal?> UomGroupFactorAsync(string fromUom, string toUom, int ugpEntry)
    {
        var groupRow = await beasContext.UomGroups.AsNoTracking()
            .Where(group => group.UgpEntry == ugpEntry)
            .Join(beasContext.UnitsOfMeasure.AsNoTracking(),
                group => group.BaseUomEntry, uom => uom.UomEntry,
                (group, uom) => uom.UomCode)
            .FirstOrDefaultAsync();

        // The group is unknown, or its base unit has no matching unit row.
        if (groupRow is null) return null;

        var baseIsFrom = string.Equals(groupRow.Trim(), fromUom, StringComparison.OrdinalIgnoreCase);
        var baseIsTo = string.Equals(groupRow.Trim(), toUom, StringComparison.OrdinalIgnoreCase);
        // A pair of two alternative units is not covered by the group factor; it falls through to
        // the formula catalogue.
        if (!baseIsFrom && !baseIsTo) return null;

        var alternativeUnit = baseIsFrom ? toUom : fromUom;

        var row = await beasContext.UomGroupLines.AsNoTracking()
            .Where(groupLine => groupLine.UgpEntry == ugpEntry)
            .Join(beasContext.UnitsOfMeasure.AsNoTracking(),
                groupLine => groupLine.UomEntry, uom => uom.UomEntry,
                (groupLine, uom) => new UomGroupRow { Code = uom.UomCode, BaseQuantity = groupLine.BaseQuantity, UnitQuantity = groupLine.UnitQuantity })
            .FirstOrDefaultAsync(row => row.Code == alternativeUnit);

        if (row is null) return null;

        var baseQty = row.BaseQuantity ?? 0m;
        var unitQty = row.UnitQuantity ?? 0m;

        // Base-to-alternative uses UnitQuantity/BaseQuantity and the reverse direction inverts it;
        // a zero or missing divisor counts as 1 so the division never throws. Example:
        // BaseQuantity 1000, UnitQuantity 1, from the base unit gives 1/1000 = 0.001, from the
        // alternative gives 1000.
        return baseIsFrom
            ? unitQty / (baseQty == 0m ? 1m : baseQty)
            : baseQty / (unitQty == 0m ? 1m : unitQty);
    }

    // Formula factor from the BEAS formula catalogue. Stored direction checked first; the reverse
    // stored direction is inverted.
    private async Task<decimal?> BeasFormulaFactorAsync(string fromUom, string toUom, QtyConversionRequest request)
    {
        // All non-empty formulas are loaded so that matching can trim and ignore case in memory.
        var rows = await beasContext.UomConversions.AsNoTracking()
            .Where(row => row.Formula != null && row.Formula != "")
            .Select(row => new UomFormulaRow
            {
                FromUom = row.FromUomCode, ToUom = row.ToUomCode, Formula = row.Formula!
            }).ToListAsync();

        var entryForward = rows.FirstOrDefault(row => row.Matches(fromUom, toUom));
        // The reverse lookup only runs when no forward row exists, so a forward row always wins.
        var entryReverse = entryForward is null
            ? rows.FirstOrDefault(row => row.Matches(toUom, fromUom))
            : null;

        if (entryForward is null && entryReverse is null) return null;

        var factor = EvaluateFormula((entryForward ?? entryReverse)!.Formula, request);
        // A formula that does not parse is treated as undefined, not as an error.
        if (factor is null) return null;

        // A formula that evaluates to 0 is treated as factor 1, so the inversion below never
        // divides by zero. A reverse-direction match returns 1/f, e.g. a stored formula of 4 read
        // backwards gives 0.25.
        var f = factor.Value == 0m ? 1m : factor.Value;
        return entryForward is not null ? f : 1m / f;
    }

    // Evaluates the UMP_FM factor expression with the request's measures
    // (missing values count as 0); null when parsing fails.
    private static decimal? EvaluateFormula(string formula, QtyConversionRequest request)
    {
        if (!ConversionFormula.TryParse(formula, out var parsed, out _)) return null;

        return parsed.Evaluate(new ConversionFormulaValues(
            request.Length ?? 0m, request.Width ?? 0m, request.Height ?? 0m, request.Density ?? 0m));
    }
}
