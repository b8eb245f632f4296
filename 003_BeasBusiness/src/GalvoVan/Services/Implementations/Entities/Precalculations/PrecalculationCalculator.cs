using System.Reflection;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Others.Scripting;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Others.Shared.Sap;
using Microsoft.AspNetCore.Http;
using BeasBusiness.Others.Shared.Translation;
using Microsoft.Extensions.Logging;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Mappings.Entities.Precalculation;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

/// <summary>
/// Thin orchestration around the PK engine. The engine owns the arithmetic; this class owns the order of
/// events — load, calculate, price every external component the engine requested, calculate again, and save.
/// </summary>
public class PrecalculationCalculator : IPrecalculationCalculator
{
    private static readonly Func<PrecalculationStructureDB, PrecalculationStructureDto> MapToDto = PrecalculationStructureMapper.FromDbToDto.Compile();

    /// <summary>
    /// These are the writable properties that carry a Column name. They are collected once per
    /// process and used to copy engine rows into entities by column name.
    /// </summary>
    private static readonly (PropertyInfo Property, string Column)[] MappedColumns = typeof(PrecalculationStructureDB).GetProperties()
        .Select(p => (p, Column: p.GetCustomAttribute<ColumnAttribute>()?.Name))
        .Where(x => x.Column != null && x.p.CanWrite)
        .Select(x => (x.p, x.Column!))
        .ToArray();

    private readonly PkStore store;
    private readonly BeasDbContext db;
    private readonly ISystemSettingsRepository settings;
    private readonly ISapItemPriceService? itemPrices;
    private readonly IHttpContextAccessor? httpContextAccessor;
    private readonly ILogger<PrecalculationCalculator>? logger;

    // A named savepoint rather than a fresh transaction when the request already runs inside one.
    private const string ScaleSavepoint = "precalc_scale";

    // Actual price depends on the actual quantity. An item recorded at hand often has no prior receipt to
    // take a price from, so the first pass determines nothing and a later one does, once the actual quantity
    // exists for it.
    private const int MaxPricePasses = 3;

    public PrecalculationCalculator(
        BeasDbContext beasContext,
        ISystemSettingsRepository settings,
        IUnitsOfMeasureRepository unitsOfMeasure,
        ISapItemPriceService? itemPrices = null,
        IHttpContextAccessor? httpContextAccessor = null,
        ILogger<PrecalculationCalculator>? logger = null)
    {
        this.db = beasContext;
        this.settings = settings;
        this.itemPrices = itemPrices;
        this.httpContextAccessor = httpContextAccessor;
        this.logger = logger;
        // The store shares this request's context, so its loads and saves take part in any
        // transaction this class opens or finds.
        this.store = new PkStore(beasContext, settings, unitsOfMeasure);
    }

    public async Task<bool> IsAutomaticAsync(int precalculationId, CancellationToken ct = default)
    {
        var row = await db.Precalculations.AsNoTracking()
            .Where(x => x.Id == precalculationId)
            .Select(x => new { x.CalculateAutomatic, x.ActualPrice })
            .FirstOrDefaultAsync(ct);

        // Both values are null when no estimate has this id. The domain rule decides what that
        // means.
        return PrecalculationDomain.IsAutomatic(row?.CalculateAutomatic, row?.ActualPrice);
    }

    public Task RecalculateAsync(int precalculationId, CancellationToken ct = default) =>
        RunAsync(precalculationId, manual: false, ct);

    public Task CalculateAsync(int precalculationId, CancellationToken ct = default) =>
        RunAsync(precalculationId, manual: true, ct);

    private async Task RunAsync(int precalculationId, bool manual, CancellationToken ct)
    {
        var loaded = await store.LoadAsync(precalculationId, ct);
        // An automatic recalculation does nothing when the stored estimate is not set to
        // automatic. A manual calculation always runs. A missing estimate is skipped without error
        // in both cases.
        if (loaded is null || (!manual && !loaded.Environment.CalculateAutomatic))
        {
            return;
        }

        await CalculateLoadedAsync(loaded, null, ct);
        // The result is saved only after all pricing passes have finished, so a half-priced result
        // is never stored.
        await store.SaveAsync(precalculationId, loaded, ct);
    }

    /// <summary>
    /// The demonstration mode walks the variable to each value in its declared range and prices the result
    /// <b>without persisting it</b>, so the user can read a cost curve and pick one. <paramref name="step"/> is
    /// an index into the range, as the engine's <c>SetScale</c> takes it, not a quantity and not a price. The
    /// actual prices overlaid to make the result realistic are rolled back with the rest, so a preview leaves
    /// nothing behind.
    /// </summary>
    public async Task<List<PrecalculationStructureDto>?> CalculateAtScaleAsync(int precalculationId, int step, CancellationToken ct = default)
    {
        var loaded = await store.LoadAsync(precalculationId, ct);
        if (loaded is null)
        {
            return null;
        }

        await CalculateUnsavedAsync(loaded, step, ct);

        return loaded.Buffer.Rows.Select(row => ToDto(precalculationId, row)).ToList();
    }

    public async Task<PrecalculationCostElementsDto?> CalculateCostElementsAsync(int precalculationId, CancellationToken ct = default)
    {
        var loaded = await store.LoadAsync(precalculationId, ct);
        if (loaded is null)
        {
            return null;
        }

        var engine = await CalculateUnsavedAsync(loaded, null, ct);
        var timeTypes = await db.TimeTypes.AsNoTracking().Select(x => new CostElementName(x.Code, x.Description)).ToListAsync(ct);
        var groups = await db.TimeTypeGroups.AsNoTracking().Select(x => new CostElementName(x.Code, x.Description)).ToListAsync(ct);
        return BuildCostElements(engine.TimeTypes, loaded.Environment.TimeTypeGroups, timeTypes, groups);
    }

    internal sealed record CostElementName(string Code, string? Description);

    internal static PrecalculationCostElementsDto BuildCostElements(IEnumerable<PkTimeType> sums, IReadOnlyDictionary<string, string> groupOfTimeType, IReadOnlyCollection<CostElementName> timeTypes, IReadOnlyCollection<CostElementName> groups)
    {
        // Codes are matched trimmed and without regard to case. When codes collide, the first name
        // row wins.
        var nameByCode = timeTypes.GroupBy(x => Key(x.Code)).ToDictionary(x => x.Key, x => x.First());
        var nameByGroup = groups.GroupBy(x => Key(x.Code)).ToDictionary(x => x.Key, x => x.First());
        var multiples = new Dictionary<string, PrecalculationCostElementDto>();
        var result = new PrecalculationCostElementsDto();

        foreach (var s in sums)
        {
            nameByCode.TryGetValue(s.TimetypeId, out var name);
            result.Elements.Add(new PrecalculationCostElementDto
            {
                Code = name?.Code.Trim() ?? s.TimetypeId,
                Description = name?.Description?.Trim(),
                MarginalCost = s.Gksum,
                FullCost = s.Vksum,
                SurchargeMarginal = s.Gkadditional,
                SurchargeFull = s.Vkadditional
            });

            groupOfTimeType.TryGetValue(s.TimetypeId, out var group);
            var key = Key(group);
            // Time types with no group, or with a group that has no name row, still appear in
            // Elements. They are only left out of the group totals.
            if (key.Length == 0 || !nameByGroup.TryGetValue(key, out var group_))
            {
                continue;
            }

            // Groups are listed in the order their first time type appears in sums. Later time
            // types of the same group add into that same accumulator.
            if (!multiples.TryGetValue(key, out var acc))
            {
                acc = new PrecalculationCostElementDto { Code = group_.Code.Trim(), Description = group_.Description?.Trim() };
                multiples[key] = acc;
                result.Groups.Add(acc);
            }

            acc.MarginalCost += s.Gksum;
            acc.FullCost += s.Vksum;
            acc.SurchargeMarginal += s.Gkadditional;
            acc.SurchargeFull += s.Vkadditional;
        }

        return result;
    }

    private static string Key(string? code) => code?.Trim().ToLowerInvariant() ?? string.Empty;

    /// <summary>
    /// Runs a calculation that must leave the stored data exactly as it found it. The scale and the cost
    /// elements are read-only endpoints, so whatever the engine and the actual prices write is rolled back
    /// rather than trusted not to be written. When a scale runs inside the request's own transaction the
    /// rollback is a savepoint; on its own it is a transaction.
    /// </summary>
    private async Task<PkEngine> CalculateUnsavedAsync(PkLoaded loaded, int? step, CancellationToken ct)
    {
        // Providers that are not relational have no transactions. Here the calculation runs
        // without a rollback, so whatever it writes is not undone.
        if (!db.Database.IsRelational())
        {
            return await CalculateLoadedAsync(loaded, step, ct);
        }

        var ambient = db.Database.CurrentTransaction;
        if (ambient is null)
        {
            var transaction = await db.Database.BeginTransactionAsync(ct);
            try
            {
                var engine = await CalculateLoadedAsync(loaded, step, ct);
                // On success the transaction is rolled back explicitly. If the engine throws,
                // disposing the uncommitted transaction discards its writes as well.
                await transaction.RollbackAsync(ct);
                return engine;
            }
            finally
            {
                await transaction.DisposeAsync();
            }
        }

        // Engine first, rollback after: the values it reports are held in memory, so retaining them past the
        // rollback is safe.
        await ambient.CreateSavepointAsync(ScaleSavepoint, ct);
        var result = await CalculateLoadedAsync(loaded, step, ct);
        await ambient.RollbackToSavepointAsync(ScaleSavepoint, ct);
        return result;
    }

    internal async Task<PkEngine> CalculateLoadedAsync(PkLoaded loaded, int? step, CancellationToken ct)
    {
        // The host carries what every script needs — the signed-in user off the UserCode claim, the desktop
        // language the texts are picked from, and a logger so a script's output shows in the server log.
        loaded.Environment.ScriptHost = new BeasScriptHost(
            httpContextAccessor?.HttpContext?.User.FindFirst("UserCode")?.Value,
            DesktopLanguageMap.FromCulture(global::System.Globalization.CultureInfo.CurrentUICulture),
            logger);
        var engine = new PkEngine(loaded.Buffer, loaded.Environment);
        // SetScale runs before the first Calculate, so every pricing pass works at the chosen
        // step.
        if (step is { } scale)
        {
            engine.SetScale(scale);
        }

        engine.Calculate();

        // Price every external material component a pass requested and run one more pass so costs are
        // recalculated with those prices. Once nothing is missing the passes stop.
        var pass = 0;
        // At most MaxPricePasses rounds of pricing run. A request still unpriced after the third
        // pass is left missing, and the engine's result stands without that price.
        while (pass < MaxPricePasses && loaded.Environment.ActualPrices.Missing.Count > 0)
        {
            await DeterminePricesAsync(loaded.Environment.ActualPrices, ct);
            engine.Calculate();
            pass++;
        }

        // Scripts run once more over the final prices, so what they write reflects the last
        // pricing pass.
        if (engine.HasScripts)
        {
            engine.Calculate();
        }

        return engine;
    }

    private static PrecalculationStructureDto ToDto(int precalculationId, PkRow row)
    {
        // A row with no buchnr_id value gets 0 here. A value outside the int range fails the cast.
        var entity = new PrecalculationStructureDB { PrecalculationId = precalculationId, BuchnrId = (int)(row.Dec("buchnr_id") ?? 0) };
        foreach (var (property, column) in MappedColumns)
        {
            // The row key columns are set from the precalculation id and the buchnr_id value
            // above, so the generic loop must not overwrite them.
            if (column == "BELNR_ID" || column == "BUCHNR_ID")
            {
                continue;
            }

            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

            object? value;
            if (type == typeof(string))
            {
                value = row.Str(column);
            }
            else if (type == typeof(DateTime))
            {
                value = row.Date(column);
            }
            else
            {
                var number = row.Dec(column);
                // Numeric columns arrive as decimals. ChangeType narrows them to the property's
                // own type, so an int column with 12.7 converts to 13, and a value outside that
                // type's range throws rather than wrapping.
                value = number is { } n ? Convert.ChangeType(n, type, global::System.Globalization.CultureInfo.InvariantCulture) : null;
            }

            property.SetValue(entity, value);
        }

        return MapToDto(entity);
    }

    /// <summary>
    /// Prices one pass of requests. The prices of all requests are prefetched together before each request
    /// is determined on its own.
    /// </summary>
    private async Task DeterminePricesAsync(PkActualPrices prices, CancellationToken ct)
    {
        var valuation = new PkValuation(db, settings, itemPrices);
        // The quantity is narrowed to decimal once, for both the prefetch and the determination,
        // so both see the same value for a request.
        await valuation.PrefetchServiceLayerPricesAsync(prices.Missing.Select(r => (r.Valuation, r.ItemCode, r.CardCode, (decimal)r.Quantity, r.CheckAgreement)).ToList(), ct);

        // Set changes the Missing collection, so the loop walks a snapshot of it rather than the
        // live collection.
        foreach (var request in prices.Missing.ToList())
        {
            // PriceDeterminationAsync takes the actual quantity the position was recorded at, so a price
            // listed per quantity range is judged at that quantity.
            var (price, _) = await valuation.PriceDeterminationAsync(request.Valuation, request.ItemCode, "", -99, request.WarehouseCode, ct, request.Quantity, request.CardCode, request.CheckAgreement);
            // The second valuation is tried only when the first yields exactly zero and a second
            // one is set. Both an empty string and "N" count as unset.
            if (price == 0 && request.Valuation2 is not "" and not "N")
            {
                (price, _) = await valuation.PriceDeterminationAsync(request.Valuation2, request.ItemCode, "", -99, request.WarehouseCode, ct, request.Quantity, request.CardCode, request.CheckAgreement);
            }

            prices.Set(request, price);
        }
    }
}
