/*
 * Keeps one batch calculation definition per item in BatchCalculations and runs it through the
 * legacy API. GetDefinitionAsync returns the stored definition, or only the global valuation
 * settings when none exists. CalculateAsync upserts the definition from the query and then
 * triggers CalculateBatch with its id. RunAsync triggers an existing id after checking that it
 * exists. Lookups by item always pick the row with the lowest Id, so any later rows for the same
 * item are never read or updated.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Calculation;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Calculation;

public class CalculationRunService(ILegacyApiClient legacyApiClient, BeasDbContext beasContext)
    : ICalculationRunRepository
{
    /// <summary>
    /// These fixed values are written only when a new definition row is created; updates to an
    /// existing row leave them untouched.
    /// </summary>
    private const string ItemCalculationType = "B";
    private const string CalculationPriceOff = "N";
    private const string PurchasedPartOff = "N";
    private const string ManufacturedPartOn = "J";
    private const string DefaultPriceListNumber = "-1";
    private const string DefaultReference = "HGK-B";
    
    public async Task<CalculationSettings> GetSettingsAsync(CancellationToken ct)
    {
        // Reads both valuation variables from global setup rows with a blank user.
        // ToDictionaryAsync throws if two such rows share the same trimmed id, and a missing
        // variable becomes an empty string.
        var values = await beasContext.BeasSysSetup.AsNoTracking()
            .Where(s => s.User.Trim() == ""
                     && (s.VariableId.Trim() == "kalk_bewertung" || s.VariableId.Trim() == "kalk_bewertung2"))
            .ToDictionaryAsync(s => s.VariableId.Trim(), s => s.Value, ct);

        return new CalculationSettings
        {
            MaterialValuation = values.GetValueOrDefault("kalk_bewertung", string.Empty).Trim(),
            MaterialValuation2 = values.GetValueOrDefault("kalk_bewertung2", string.Empty).Trim()
        };
    }

    public async Task<CalculationDefinition> GetDefinitionAsync(string itemCode, CancellationToken ct)
    {
        var existing = await FindDefinitionQuery(itemCode).AsNoTracking().FirstOrDefaultAsync(ct);

        // Without a stored definition, only the two valuation fields are filled from the settings;
        // BatchCalculationId and the other fields keep their defaults.
        if (existing == null)
        {
            var settings = await GetSettingsAsync(ct);

            return new CalculationDefinition
            {
                MaterialValuation = settings.MaterialValuation,
                MaterialValuation2 = settings.MaterialValuation2
            };
        }

        return new CalculationDefinition
        {
            BatchCalculationId = existing.Id,
            CalculationSchema = existing.SchemaId?.Trim() ?? string.Empty,
            MaterialValuation = existing.MaterialValuation?.Trim() ?? string.Empty,
            MaterialValuation2 = existing.MaterialValuation2?.Trim() ?? string.Empty,
            OneStep = existing.OneLevel.GetValueOrDefault() == 1,
            Warehouse = existing.WarehouseCodes?.Trim() ?? string.Empty,
            IVersion = existing.VersionId?.Trim() ?? string.Empty,
            Variant = existing.Variant?.Trim() ?? string.Empty
        };
    }

    public async Task<CalculationRunResult> CalculateAsync(CalculationRunQuery query, CancellationToken ct)
    {
        // The definition is saved first because the remote call needs a persisted row id; if the
        // remote call then fails, the saved changes remain.
        var batchCalculationId = await SaveDefinitionAsync(query, ct);
        var body = await RunBatchAsync(batchCalculationId, ct);

        return new CalculationRunResult
        {
            BatchCalculationId = batchCalculationId,
            Body = body
        };
    }

    private async Task<int> SaveDefinitionAsync(CalculationRunQuery query, CancellationToken ct)
    {
        var itemCode = query.ItemCode.Trim();

        // This query is tracked, unlike the read in GetDefinitionAsync, so the assignments below
        // are saved as an update to the existing row.
        var row = await FindDefinitionQuery(itemCode).FirstOrDefaultAsync(ct);

        var now = DateTime.Now;

        if (row == null)
        {
            row = new BatchCalculationDB
            {
                ShortDescription = "Item: " + itemCode,
                Type = ItemCalculationType,
                ForItemCalculation = itemCode,
                ItemCodeFrom = itemCode,
                ItemCodeTo = itemCode,
                EnterCalculationPrice = CalculationPriceOff,
                PriceListNumber = DefaultPriceListNumber,
                Reference = DefaultReference,
                CalculationPriceReference = DefaultReference,
                PurchasedPart = PurchasedPartOff,
                PurchasedEnterCalculationPrice = CalculationPriceOff,
                ManufacturedPart = ManufacturedPartOn,
                IncludeLockedItems = 1,
                InOneTask = 1,
                SaveFull = 1,
                AutomaticCalculation = 0,
                CalculatePerWarehouse = 0,
                SpecialPrice = 0,
                BlanketAgreementPrice = 0,
                OneLevelLinked = 0,
                CreatedTimestamp = now,
                CreatedUser = query.CurrentUser
            };

            beasContext.BatchCalculations.Add(row);
        }

        // These fields are overwritten on every save, for new and existing rows alike. Blank trims
        // them and stores null for empty input, e.g. "  " becomes null and " W1 " becomes "W1".
        row.SchemaId = Blank(query.CalculationSchema);
        row.MaterialValuation = Blank(query.MaterialValuation);
        row.MaterialValuation2 = Blank(query.MaterialValuation2);
        row.OneLevel = query.OneStep ? 1 : 0;
        row.WarehouseCodes = Blank(query.Warehouse);
        row.VersionId = Blank(query.IVersion);
        row.Variant = Blank(query.Variant);
        row.ModifiedTimestamp = now;
        row.ModifiedUser = query.CurrentUser;

        await beasContext.SaveChangesAsync(ct);

        // The Id is read after SaveChangesAsync, so for a newly added row it holds the key
        // assigned on insert.
        return row.Id;
    }

    public async Task<string> RunAsync(int batchCalculationId, CancellationToken ct)
    {
        // A no-tracking existence check means an unknown id raises KeyNotFoundException instead of
        // reaching the legacy API.
        var exists = await beasContext.BatchCalculations.AsNoTracking()
            .AnyAsync(b => b.Id == batchCalculationId, ct);

        if (!exists)
            throw new KeyNotFoundException($"Batch calculation '{batchCalculationId}' not found.");

        return await RunBatchAsync(batchCalculationId, ct);
    }

    private IQueryable<BatchCalculationDB> FindDefinitionQuery(string itemCode)
    {
        return beasContext.BatchCalculations
            .Where(b => b.ForItemCalculation == itemCode)
            .OrderBy(b => b.Id);
    }

    private async Task<string> RunBatchAsync(int batchCalculationId, CancellationToken ct)
    {
        // The id is passed as a quoted, escaped string, e.g. 42 becomes CalculateBatch("42").
        var url = $"/odata4/Calculation/CalculateBatch({Quote(batchCalculationId.ToString())})";

        var response = await legacyApiClient.GetAsync(url, ct);
        var body = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(
                $"RENRIZA Error ({(int)response.StatusCode}): {body}",
                null,
                response.StatusCode
            );
        }

        return body;
    }

    /// <summary>
    /// A null value becomes an empty string, giving just a pair of quote characters.
    /// </summary>
    private static string Quote(string value) =>
        $"\"{Uri.EscapeDataString(value ?? string.Empty)}\"";

    private static string? Blank(string? value)
    {
        var s = value?.Trim() ?? string.Empty;
        return s.Length == 0 ? null : s;
    }
}
