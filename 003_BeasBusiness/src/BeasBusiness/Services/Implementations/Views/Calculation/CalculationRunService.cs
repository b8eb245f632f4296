/*
 * Saves a per-item batch calculation definition in the BatchCalculations table and runs it through
 * the legacy OData CalculateBatch endpoint, returning the raw response body. GetDefinitionAsync
 * reads the lowest-Id definition for an item. When the item has none, it falls back to the global
 * valuation settings in BeasSysSetup. CalculateAsync first creates or updates that definition and
 * then runs it by id. RunAsync runs an existing id after checking that it exists. A non-success
 * legacy response becomes an exception that carries the response body.
 */
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Models.Calculation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Calculation;

public class CalculationRunService : ICalculationRunRepository
{
    private const string ItemCalculationType = "B";
    private const string CalculationPriceOff = "N";
    private const string PurchasedPartOff = "N";
    private const string ManufacturedPartOn = "J";
    private const string DefaultPriceListNumber = "-1";
    private const string DefaultReference = "HGK-B";

    private readonly ILegacyApiClient legacyApiClient;
    private readonly BeasDbContext beasContext;

    public CalculationRunService(ILegacyApiClient legacyApiClient, BeasDbContext beasContext)
    {
        this.legacyApiClient = legacyApiClient;
        this.beasContext = beasContext;
    }

    public async Task<CalculationSettings> GetSettingsAsync(CancellationToken ct)
    {
        // Only rows with a blank User are read, as global settings. ToDictionaryAsync throws if
        // two such rows trim to the same VariableId.
        var values = await beasContext.BeasSysSetup.AsNoTracking()
            .Where(s => s.User.Trim() == "" && (s.VariableId.Trim() == "kalk_bewertung" || s.VariableId.Trim() == "kalk_bewertung2"))
            .ToDictionaryAsync(s => s.VariableId.Trim(), s => s.Value, ct);

        // A variable with no row becomes an empty string, not null.
        return new CalculationSettings
        {
            MaterialValuation = values.GetValueOrDefault("kalk_bewertung", string.Empty).Trim(),
            MaterialValuation2 = values.GetValueOrDefault("kalk_bewertung2", string.Empty).Trim(),
        };
    }

    public async Task<CalculationDefinition> GetDefinitionAsync(string itemCode, CancellationToken ct)
    {
        // FindDefinitionQuery orders by Id, so when an item has several definitions the lowest Id
        // is read. SaveDefinitionAsync updates that same row.
        var row = await FindDefinitionQuery(itemCode).AsNoTracking().FirstOrDefaultAsync(ct);
        if (row == null)
        {
            // With no stored definition, only the two valuations are filled in from system setup.
            // BatchCalculationId and the other fields are not set here.
            var settings = await GetSettingsAsync(ct);
            return new CalculationDefinition
            {
                MaterialValuation = settings.MaterialValuation,
                MaterialValuation2 = settings.MaterialValuation2,
            };
        }

        // Null columns become empty strings. ProductConfiguration is empty when Vri is null or not
        // positive, so a Vri of 42 gives "42" in invariant culture.
        return new CalculationDefinition
        {
            BatchCalculationId = row.Id,
            CalculationSchema = row.SchemaId?.Trim() ?? string.Empty,
            MaterialValuation = row.MaterialValuation?.Trim() ?? string.Empty,
            MaterialValuation2 = row.MaterialValuation2?.Trim() ?? string.Empty,
            OneStep = row.OneLevel == 1,
            Warehouse = row.WarehouseCodes?.Trim() ?? string.Empty,
            IVersion = row.VersionId?.Trim() ?? string.Empty,
            Variant = row.Variant?.Trim() ?? string.Empty,
            ProductConfiguration = row.Vri is > 0 ? row.Vri.Value.ToString(CultureInfo.InvariantCulture) : string.Empty,
        };
    }

    public async Task<CalculationRunResult> CalculateAsync(CalculationRunQuery query, CancellationToken ct)
    {
        // The definition must be committed before the run, because the legacy endpoint receives
        // only the id and reads the settings itself.
        var calculationId = await SaveDefinitionAsync(query, ct);
        var body = await RunBatchAsync(calculationId, ct);

        return new CalculationRunResult
        {
            BatchCalculationId = calculationId,
            Body = body,
        };
    }

    private async Task<int> SaveDefinitionAsync(CalculationRunQuery query, CancellationToken ct)
    {
        var itemCode = query.ItemCode.Trim();
        // This query is tracked, unlike the one in GetDefinitionAsync, so edits to an existing row
        // are written by SaveChangesAsync.
        var row = await FindDefinitionQuery(itemCode).FirstOrDefaultAsync(ct);
        // One local timestamp is shared by the created and modified stamps of a new row.
        var now = DateTime.Now;
        if (row == null)
        {
            // These fields are set only when the row is created. An existing row keeps its
            // creation values and fixed flags.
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
                CreatedUser = query.CurrentUser,
            };
            // For an added row, row.Id is read only after the save below.
            beasContext.BatchCalculations.Add(row);
        }

        // Blank maps null or whitespace-only input to null. Clearing a field in the query
        // therefore clears the column instead of storing "".
        row.SchemaId = Blank(query.CalculationSchema);
        row.MaterialValuation = Blank(query.MaterialValuation);
        row.MaterialValuation2 = Blank(query.MaterialValuation2);
        // Stored as 1 or 0. GetDefinitionAsync treats only 1 as true.
        row.OneLevel = query.OneStep ? 1 : 0;
        row.WarehouseCodes = Blank(query.Warehouse);
        row.VersionId = Blank(query.IVersion);
        row.Variant = Blank(query.Variant);
        // A zero or negative configuration is stored as 0, which GetDefinitionAsync reads back as
        // an empty string.
        row.Vri = query.ProductConfiguration > 0 ? query.ProductConfiguration : 0;
        row.ModifiedTimestamp = now;
        row.ModifiedUser = query.CurrentUser;

        await beasContext.SaveChangesAsync(ct);
        return row.Id;
    }

    public async Task<string> RunAsync(int batchCalculationId, CancellationToken ct)
    {
        // Unknown ids fail here with a not-found error before any legacy call is made.
        if (!await beasContext.BatchCalculations.AsNoTracking().AnyAsync(b => b.Id == batchCalculationId, ct))
        {
            throw new EntityNotFoundException("BATCH_CALCULATION", batchCalculationId);
        }

        return await RunBatchAsync(batchCalculationId, ct);
    }

    private IQueryable<BatchCalculationDB> FindDefinitionQuery(string itemCode)
    {
        // This is an exact match. SaveDefinitionAsync passes a trimmed item code, but
        // GetDefinitionAsync passes it as given.
        return beasContext.BatchCalculations
            .Where(b => b.ForItemCalculation == itemCode)
            .OrderBy(b => b.Id);
    }

    private async Task<string> RunBatchAsync(int batchCalculationId, CancellationToken ct)
    {
        // The id is sent as a quoted string key. For example, id 17 gives
        // /odata4/Calculation/CalculateBatch("17").
        var path = "/odata4/Calculation/CalculateBatch(" + Quote(batchCalculationId.ToString()) + ")";
        var response = await legacyApiClient.GetAsync(path, ct);
        // The body is read before the status check so the error can include it.
        var body = await response.Content.ReadAsStringAsync(ct);
        if (!response.IsSuccessStatusCode)
        {
            throw LegacyApiError.Refused(response, body);
        }

        return body;
    }

    private static string Quote(string value)
    {
        // Null becomes "". The value is percent-encoded and then wrapped in double quotes.
        return "\"" + Uri.EscapeDataString(value ?? string.Empty) + "\"";
    }

    private static string Blank(string value)
    {
        var text = value?.Trim() ?? string.Empty;
        // For example, "  A1 " becomes "A1" and "   " becomes null.
        return text.Length == 0 ? null : text;
    }
}
