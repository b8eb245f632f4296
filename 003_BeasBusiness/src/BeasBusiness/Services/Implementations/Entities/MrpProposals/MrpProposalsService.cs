/*
 * Turns the directly planned rows of an MRP scenario run into priced order proposals, and then
 * into MrpOrders rows: type "F" production requests and type "B" purchase requests. Most
 * operations first confirm the scenario and look up the item's run row, and that row's flags
 * decide whether buying, making or transferring is allowed. Batch creation saves one row at a time
 * and stops at the first save failure. The planner-tab purchase and make operations save all their
 * rows in one step, then pass the ids to the purchase or production request repositories to build
 * the SAP document, and delete the still-open rows again if that step throws. Transfer requests
 * skip MrpOrders and post an InventoryTransferRequests document through the Service Layer client.
 */
using System.Globalization;
using System.Text.Json;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Invoice;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.MrpProposal;
using BeasBusiness.Models.MrpScenario;
using BeasBusiness.Models.MrpResult;
using BeasBusiness.Models.ProductionRequest;
using BeasBusiness.Models.PurchaseRequest;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Mrp;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;

namespace BeasBusiness.Services.Implementations.Entities.MrpProposals;

public class MrpProposalsService : IMrpProposalsRepository
{
    /// <summary>
    /// Written to MrpOrderDB.Typ. Production requests get "F" and purchase requests get "B".
    /// </summary>
    private const string ProductionRequestType = "F";
    private const string PurchaseRequestType = "B";
    /// <summary>
    /// New rows get status 0. OpenRowsQuery treats 0 or null as still open, so only such rows can
    /// be backed out.
    /// </summary>
    private const int OpenStatus = 0;
    /// <summary>
    /// Setting names passed to ISystemSettingsRepository.GetMapAsync: the default production type
    /// and the default production warehouse.
    /// </summary>
    private const string ProductionTypeVariable = "auftr_typ";
    private const string ProductionWarehouseVariable = "mw_fertzugangwhscode";
    // A production order linked to an A/R reserve invoice instead of to work documents.
    private const string InvoiceLink = "V";
    /// <summary>
    /// Written to IsGrossPrice. Also compared with Items.ProductionRelease ("N" means not released)
    /// and with Invoices.ReserveInvoice.
    /// </summary>
    private const string Yes = "Y";
    private const string No = "N";
    /// <summary>
    /// PurchaseUnitPrice rounds to this many decimals, and Cut trims Info to this many characters.
    /// </summary>
    private const int PriceDecimals = 6;
    private const int InfoLength = 100;

    private readonly BeasDbContext beasContext;
    private readonly IMrpResultsRepository mrpResults;
    private readonly ISapItemPriceService itemPrices;
    private readonly ISystemSettingsRepository systemSettings;
    private readonly IPurchaseRequestsRepository purchaseRequests;
    private readonly IProductionRequestsRepository productionRequests;
    private readonly ISapServiceLayerClient sapClient;
    /// <summary>
    /// Every "today", delivery-date floor and CreatedOn stamp in this class is read from this
    /// provider's local time.
    /// </summary>
    private readonly TimeProvider timeProvider;

    // A planner fulfils a requirement raised by SALES (K) or by a PRODUCTION order (F): the open
    // lines of a sales order, the open lines of a production order's bill of materials, or the
    // open lines of an A/R reserve invoice (V).
    private const string SalesOrderLink = "K";
    private const string WorkOrderLink = "F";
    /// <summary>
    /// Line status for sales order and invoice lines; the document status below is checked on the
    /// invoice header.
    /// </summary>
    private const string OpenLineStatus = "O";
    private const string OpenDocumentStatus = "O";
    /// <summary>
    /// Service Layer entity that CreateTransferAsync posts to.
    /// </summary>
    private const string TransferRequestsEntity = "InventoryTransferRequests";
    /// <summary>
    /// Compared with the trimmed MrpResultDto.ProcurementMethod. Only such items may be
    /// transferred.
    /// </summary>
    private const string BuyProcurementMethod = "B";
    /// <summary>
    /// Separator of MrpScenarios.ReplenishmentWarehouseCodes, for example "W01,W02".
    /// </summary>
    private const char WarehouseListSeparator = ',';
    private const string SapDateFormat = "yyyy-MM-dd";

    public MrpProposalsService(BeasDbContext beasContext, IMrpResultsRepository mrpResults, ISapItemPriceService itemPrices, ISystemSettingsRepository systemSettings, IPurchaseRequestsRepository purchaseRequests, IProductionRequestsRepository productionRequests, ISapServiceLayerClient sapClient, TimeProvider timeProvider)
    {
        this.beasContext = beasContext;
        this.mrpResults = mrpResults;
        this.itemPrices = itemPrices;
        this.systemSettings = systemSettings;
        this.purchaseRequests = purchaseRequests;
        this.productionRequests = productionRequests;
        this.sapClient = sapClient;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Sizes proposals for the run without saving anything: run rows and their detail balances go
    /// through MrpProposalSizer together with the working-day calendar, and the result is then
    /// priced in place.
    /// </summary>
    public async Task<IReadOnlyList<MrpProposalDto>> PreassignAsync(MrpPreassignRequestDto request, CancellationToken ct = default)
    {
        // The scenario check runs before argument validation, so an unknown scenario reports
        // EntityNotFoundException even when the method is also invalid.
        await EnsureScenarioExistsAsync(request.ScenarioId, ct);
        if (request.Method != "B" && request.Method != "M")
            throw new InvalidOperationException($"Pre-assign sizes Buy (B) or Make (M) items, not '{request.Method}'.");
        // Zero security days is allowed; only a negative count is refused.
        if (request.SecurityDays < 0)
            throw new InvalidOperationException("The security days cannot be negative.");
        var today = Today();

        // The still-unsized proposals of the run, directly planned items only.
        var rows = await RunRowsQuery(request.ScenarioId).ToListAsync(ct);
        // The detail lines come ordered by item, version and position, which is the order the
        // sizer receives them in.
        var lines = await DetailLinesQuery(request.ScenarioId).ToListAsync(ct);
        var workdays = await MrpPlanningEndCalendar.ReadWorkdaysAsync(beasContext.BeasKalenders, today, ct);
        // The same Today() value feeds both the calendar read and the sizer, so they agree on the
        // starting day.
        var proposals = MrpProposalSizer.Size(rows, lines, workdays, today, request.SecurityDays, request.Method);
        // PriceAsync mutates the returned proposal objects; it does not replace the list.
        await PriceAsync(proposals, ct);
        return proposals;
    }

    /// <summary>
    /// Creates one MrpOrders row per accepted line. Validation runs over all lines first, then
    /// every lookup the loop needs is done up front, and rows are saved one by one. Lines refused
    /// by SkipReason are reported in Skipped. A failing save is reported in Failed and ends the
    /// run, so rows saved before it stay saved.
    /// </summary>
    public async Task<MrpCreateRequestsResultDto> CreateRequestsAsync(MrpCreateRequestsDto request, string currentUser, Func<Exception, string> describeFailure, CancellationToken ct = default)
    {
        await EnsureScenarioExistsAsync(request.ScenarioId, ct);
        // Indexes the run rows by item key. A later duplicate key is dropped, so the first row in
        // code/version order wins.
        var runRows = RowsByItem(await RunRowsQuery(request.ScenarioId).ToListAsync(ct));
        // Any structural problem throws before any lookup or insert, which is what the "Nothing
        // was created" message promises.
        ValidateLines(request.Lines, runRows);
        var productionType = await ProductionTypeAsync();
        // Only Make lines need release flags, rule groups and warehouse rules; trimmed and
        // distinct codes keep those queries small.
        var makeItemCodes = MakeItemCodes(request.Lines);
        var notReleased = await NotReleasedItemsAsync(makeItemCodes, ct);
        var ruleGroups = await RuleGroupsAsync(makeItemCodes, ct);
        // Rules are looked up only for Make lines that will not be skipped, once per distinct
        // question.
        var warehouseRules = await WarehouseRulesAsync(request.Lines, runRows, notReleased, ruleGroups, ct);
        // today is used only as a floor for delivery dates. now is the CreatedOn stamp shared by
        // every row of this call.
        var today = timeProvider.GetLocalNow().Date;
        var now = timeProvider.GetLocalNow().DateTime;
        var result = new MrpCreateRequestsResultDto();
        foreach (var line in request.Lines)
        {
            // Cannot miss: ValidateLines already refused any line whose key is not in runRows.
            var row = runRows[MrpProposalSizer.ItemKey(line.ItemCode, line.ItemVersion)];
            // The release flag is keyed by the trimmed code, matching how NotReleasedItemsAsync
            // builds its set.
            var reason = SkipReason(line, row, notReleased.Contains(row.ItemCode.Trim()));
            if (reason != null)
            {
                result.Skipped.Add(Outcome(line, reason));
                continue;
            }
            // Past dates are pulled up to today. For example, a line dated three days ago is
            // requested for today, while a future date is kept with its time dropped. DeliveryDate
            // is non-null here because LineProblem refused null dates.
            var requestDate = line.DeliveryDate!.Value.Date < today ? today : line.DeliveryDate.Value.Date;
            var createdOn = now;
            // The warehouseRules lookup always finds an entry: WarehouseRulesAsync stored one,
            // possibly null, for every Make line with no skip reason, built by the same
            // WarehouseRuleQuestionFor call.
            var requestRow = line.Action == "M"
                ? CreateRequestProductionRow(line, row, productionType, requestDate, warehouseRules[WarehouseRuleQuestionFor(row, ruleGroups)])
                : PurchaseRequest(line, row, requestDate);
            requestRow.CreatedOn = createdOn;
            requestRow.CreatedBy = currentUser;
            try
            {
                // Each line is saved on its own, so one bad row fails only from this point on and
                // earlier rows keep their ids.
                beasContext.MrpOrders.Add(requestRow);
                await beasContext.SaveChangesAsync(ct);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // Detaching the failed row stops it from being sent again by any later
                // SaveChangesAsync on this shared context.
                beasContext.Entry(requestRow).State = EntityState.Detached;
                // The loop ends here: lines after the failing one appear in neither Created nor
                // Skipped. Cancellation is not caught and propagates to the caller.
                result.Failed = Outcome(line, describeFailure(exception));
                return result;
            }
            result.Created.Add(new MrpCreatedRequestDto { ItemCode = line.ItemCode, ItemVersion = line.ItemVersion, Action = line.Action, RequestId = requestRow.Id });
        }
        return result;
    }

    /// <summary>
    /// Only rows with DirectItem = 1 are proposals. Ordering by code and version is what lets
    /// RowsByItem keep the first duplicate deterministically.
    /// </summary>
    internal IQueryable<MrpResultDto> RunRowsQuery(int scenarioId) =>
        mrpResults.Get()
            .Where(r => r.ScenarioId == scenarioId && r.DirectItem == 1)
            .OrderBy(r => r.ItemCode)
            .ThenBy(r => r.ItemVersion);

    internal IQueryable<MrpProposalSizer.DetailLine> DetailLinesQuery(int scenarioId) =>
        DetailLines(beasContext.MrpDetails.AsNoTracking().Where(d => d.ScenarioId == scenarioId));

    /// <summary>
    /// Orders by item, version and position before projecting, so the consumers can walk each
    /// item's balances in sequence.
    /// </summary>
    private static IQueryable<MrpProposalSizer.DetailLine> DetailLines(IQueryable<MrpDetailDB> details) =>
        details.OrderBy(d => d.ItemCode).ThenBy(d => d.Version).ThenBy(d => d.Position)
            .Select(d => new MrpProposalSizer.DetailLine(d.ItemCode, d.Version, d.Position, d.Date, d.Balance));

    /// <summary>
    /// The filter runs on the exact code list passed in; callers pass trimmed codes.
    /// </summary>
    internal IQueryable<ItemReleaseFlag> ReleaseFlagsQuery(IReadOnlyCollection<string> itemCodes) =>
        beasContext.Items.AsNoTracking().Where(i => itemCodes.Contains(i.ItemCode))
            .Select(i => new ItemReleaseFlag { ItemCode = i.ItemCode, ProductionRelease = i.ProductionRelease });

    internal sealed class ItemReleaseFlag
    {
        public string ItemCode { get; set; } = "";
        public string? ProductionRelease { get; set; }
    }

    /// <summary>
    /// One entry per matching Items row; RuleGroupsAsync keys the result by the trimmed code.
    /// </summary>
    internal IQueryable<ItemRuleGroup> RuleGroupsQuery(IReadOnlyCollection<string> itemCodes) =>
        beasContext.Items.AsNoTracking()
            .Where(i => itemCodes.Contains(i.ItemCode))
            .Select(i => new ItemRuleGroup(i.ItemCode, i.WareHouseRuleCode));

    internal sealed record ItemRuleGroup(string ItemCode, string? RuleGroup);

    /// <summary>
    /// Checks existence only, without tracking or loading the scenario.
    /// </summary>
    private async Task EnsureScenarioExistsAsync(int scenarioId, CancellationToken ct)
    {
        if (!await beasContext.MrpScenarios.AsNoTracking().AnyAsync(s => s.Id == scenarioId, ct))
            throw new EntityNotFoundException("MRP_SCENARIO", scenarioId);
    }

    // Only proposals with a supplier are priced; the proposals themselves are never saved.
    private async Task PriceAsync(IReadOnlyList<MrpProposalDto> proposals, CancellationToken ct)
    {
        // Every proposal is reset first, so a proposal with no supplier or no price answer ends
        // with price 0 and no currency.
        foreach (var proposal in proposals)
        {
            proposal.ProposedPrice = 0;
            proposal.ProposedCurrency = null;
        }
        var priced = proposals.Where(p => p.Supplier != null).ToList();
        if (priced.Count == 0)
            return;
        // Queries are built in the same order as priced; the answers are matched back by index.
        var queries = priced.Select(p => new SapItemPriceQuery(
            CardCode: p.Supplier!,
            ItemCode: p.ItemCode,
            Date: p.ProposedDeliveryDate,
            InventoryQuantity: p.Quantity,
            AgreementNumber: p.AgreementNumber)).ToList();
        var answers = await itemPrices.GetManyAsync(queries, ct);
        // Stops at the shorter list, so missing trailing answers leave those proposals at 0. A
        // null answer leaves its proposal unpriced.
        for (var index = 0; index < priced.Count && index < answers.Count; index++)
        {
            var answer = answers[index];
            if (answer == null)
                continue;
            var proposal = priced[index];
            proposal.ProposedPrice = PurchaseUnitPrice(answer, proposal.PurchaseUnitFactor);
            proposal.ProposedCurrency = answer.Currency;
        }
    }

    // ItemPrice.Price is per stocking (InventoryUOM) unit; the purchase order page
    // prices per buying unit, so the answer is brought over by the item's NumInBuy.
    private static decimal PurchaseUnitPrice(SapItemPrice answer, decimal? numInBuy)
    {
        // A null, zero or negative conversion factor counts as 1. Example: price 2.5 with 10 %
        // discount and NumInBuy 12 gives 2.5 × 0.9 × 12 = 27.000000.
        var factor = numInBuy is > 0 ? numInBuy.Value : 1m;
        return decimal.Round(answer.Price * (1 - answer.Discount / 100m) * factor, PriceDecimals);
    }

    private async Task<string> ProductionTypeAsync()
    {
        // A missing setting becomes "", which then goes into both Info and ProductionType of each
        // production row.
        var variables = await systemSettings.GetMapAsync([ProductionTypeVariable]);
        return variables.GetValueOrDefault(ProductionTypeVariable) ?? "";
    }

    /// <summary>
    /// The key comes from MrpProposalSizer.ItemKey, so lookups with request code and version match
    /// the same way. TryAdd keeps the first row per key without throwing on duplicates.
    /// </summary>
    private static Dictionary<(string Code, string Version), MrpResultDto> RowsByItem(IReadOnlyList<MrpResultDto> rows)
    {
        var byItem = new Dictionary<(string Code, string Version), MrpResultDto>();
        foreach (var row in rows)
            byItem.TryAdd(MrpProposalSizer.ItemKey(row.ItemCode, row.ItemVersion), row);
        return byItem;
    }

    private static void ValidateLines(IReadOnlyList<MrpCreateRequestLineDto> lines, IReadOnlyDictionary<(string Code, string Version), MrpResultDto> runRows)
    {
        // An empty request is refused outright, not treated as "nothing to do".
        if (lines.Count == 0)
            throw new InvalidOperationException("Create request needs at least one line.");
        for (var index = 0; index < lines.Count; index++)
        {
            var line = lines[index];
            var problem = LineProblem(line, runRows);
            if (problem.Length > 0)
                throw new InvalidOperationException($"Line {index + 1} ({ItemLabel(line)}): {problem}. Nothing was created.");
        }
    }

    /// <summary>
    /// Checks are ordered: membership in the run, action, quantity, then date. The first failure is
    /// returned, and "" means the line is well formed.
    /// </summary>
    private static string LineProblem(MrpCreateRequestLineDto line, IReadOnlyDictionary<(string Code, string Version), MrpResultDto> runRows)
    {
        if (!runRows.ContainsKey(MrpProposalSizer.ItemKey(line.ItemCode, line.ItemVersion)))
            return "the item is not a directly planned item of this run";
        if (line.Action != "B" && line.Action != "M")
            return $"the action must be Buy (B) or Make (M), not '{line.Action}'";
        if (line.Quantity <= 0)
            return "the quantity must be greater than 0";
        if (line.DeliveryDate == null)
            return "a delivery date is required";
        return "";
    }

    // Why a proposal gets no request. Buy from the MRP result, Make from the item master:
    // the hard planning rules are re-checked even when the plan row was saved before them.
    private static string? SkipReason(MrpCreateRequestLineDto line, MrpResultDto row, bool notReleased)
    {
        // Only "B" and "M" reach this point because LineProblem refused other actions, so
        // everything that is not "B" is a Make line.
        if (line.Action == "B")
        {
            // A blank or whitespace supplier counts as missing.
            if (Text(line.Supplier) == null)
                return "The line has no supplier.";
            if (!row.IsPurchaseItem)
                return "The item is not a purchase item.";
            return null;
        }
        // The Make checks use the run row's flags plus the live release flag, so an item
        // un-released after the run is still skipped.
        if (!row.IsMake)
            return "The item is not a Make item.";
        if (row.IsOrderRelated)
            return "The item is order-related.";
        if (notReleased)
            return "The item is not released for production.";
        return null;
    }

    /// <summary>
    /// Trimmed and distinct, so " A1" and "A1" lead to a single lookup.
    /// </summary>
    private static List<string> MakeItemCodes(IReadOnlyList<MrpCreateRequestLineDto> lines) =>
        lines.Where(line => line.Action == "M").Select(line => line.ItemCode.Trim()).Distinct().ToList();

    private async Task<HashSet<string>> NotReleasedItemsAsync(IReadOnlyCollection<string> itemCodes, CancellationToken ct)
    {
        // An empty list returns an empty set without a database round trip.
        if (itemCodes.Count == 0)
            return [];
        var flags = await ReleaseFlagsQuery(itemCodes).ToListAsync(ct);
        // Only an explicit "N", after trimming, marks an item as not released. A null flag or an
        // item missing from Items counts as released.
        return flags.Where(flag => flag.ProductionRelease?.Trim() == No).Select(flag => flag.ItemCode.Trim()).ToHashSet();
    }

    private async Task<Dictionary<string, string>> RuleGroupsAsync(IReadOnlyCollection<string> itemCodes, CancellationToken ct)
    {
        // Returns an empty map without querying when there are no Make lines.
        if (itemCodes.Count == 0)
            return [];
        // Several rows for one trimmed code collapse to the first one, and a null group becomes
        // "".
        return (await RuleGroupsQuery(itemCodes).ToListAsync(ct))
            .GroupBy(group => group.ItemCode.Trim())
            .ToDictionary(group => group.Key, group => group.First().RuleGroup?.Trim() ?? "");
    }

    /// <summary>
    /// Answers each distinct warehouse-rule question once for the Make lines that
    /// CreateRequestsAsync will actually create, so the creation loop can read its rule from
    /// memory.
    /// </summary>
    private async Task<Dictionary<WarehouseRuleQuestion, WarehouseRuleMatch?>> WarehouseRulesAsync(
        IReadOnlyList<MrpCreateRequestLineDto> lines,
        IReadOnlyDictionary<(string Code, string Version), MrpResultDto> runRows,
        IReadOnlySet<string> notReleased,
        IReadOnlyDictionary<string, string> ruleGroups,
        CancellationToken ct)
    {
        var rules = new Dictionary<WarehouseRuleQuestion, WarehouseRuleMatch?>();
        foreach (var line in lines.Where(line => line.Action == "M"))
        {
            var row = runRows[MrpProposalSizer.ItemKey(line.ItemCode, line.ItemVersion)];
            var question = WarehouseRuleQuestionFor(row, ruleGroups);
            // A question already asked is skipped even when its stored answer is null, because
            // ContainsKey is true for a stored null.
            if (rules.ContainsKey(question) || SkipReason(line, row, notReleased.Contains(row.ItemCode.Trim())) != null)
                continue;
            // One lookup per distinct question; the line creation then needs no logistic lookup.
            rules[question] = await WorkOrderWarehouseRule.FindAsync(beasContext, question, ct);
        }
        return rules;
    }

    /// <summary>
    /// Both warehouse arguments get the trimmed default warehouse of the run row, or "" when it is
    /// blank. An item with no rule group gets "".
    /// </summary>
    private static WarehouseRuleQuestion WarehouseRuleQuestionFor(MrpResultDto row, IReadOnlyDictionary<string, string> ruleGroups)
    {
        var itemCode = row.ItemCode.Trim();
        var warehouse = Text(row.DefaultWarehouse) ?? "";
        // The same inputs always produce the same arguments, so the question built in
        // WarehouseRulesAsync and the one built in the creation loop agree.
        return new WarehouseRuleQuestion("WONEW", itemCode, ruleGroups.GetValueOrDefault(itemCode) ?? "", warehouse, warehouse, "", "", true);
    }

    /// <summary>
    /// With no matching rule, the warehouse falls back to the run row's default, and the bin code
    /// and production line become "".
    /// </summary>
    private static MrpOrderDB CreateRequestProductionRow(MrpCreateRequestLineDto line, MrpResultDto row, string productionType, DateTime deliveryDate, WarehouseRuleMatch? rule) =>
        ProductionRequest(line, row, productionType, deliveryDate, warehouse: rule?.Warehouse, binCode: rule?.BinCode, productionLine: rule?.ProductionLine);

    // The one shape of a production request, shared by the create-requests button
    // and the planner tab.
    private static MrpOrderDB ProductionRequest(
        MrpCreateRequestLineDto line,
        MrpResultDto row,
        string productionType,
        DateTime deliveryDate,
        string? warehouse = null,
        string? customer = null,
        string? info = null,
        MrpLinkDto? link = null,
        string? binCode = null,
        string? productionLine = null) => new()
    {
        Typ = ProductionRequestType,
        Status = OpenStatus,
        ItemCode = row.ItemCode,
        Version = row.ItemVersion,
        Quantity = line.Quantity,
        DeliveryDate = deliveryDate,
        Info = info == null ? productionType : Cut(info, InfoLength),
        ProductionType = productionType,
        WhsCode = Text(warehouse) ?? Text(row.DefaultWarehouse),
        Project = "",
        Udf1 = "",
        Udf2 = "",
        Udf3 = "",
        Udf4 = "",
        AdditionalText = "",
        CardCode = Text(customer) ?? "",
        BaseType = link?.BaseType ?? "",
        BaseDocEntry = link?.BaseDocEntry,
        BaseDocNum = link?.BaseDocNum ?? 0,
        BaseLine = link?.BaseLine ?? 0,
        BaseLine2 = link?.BaseLine2 ?? 0,
        BinCode = Text(binCode) ?? "",
        ProductionLine = Text(productionLine) ?? "",
    };


    /// <summary>
    /// Builds a type "B" row. A null price is stored as 0, and the supplier and currency are
    /// trimmed or null when blank. The warehouse argument wins over the run row's default. Only a
    /// positive agreement number is kept; zero or negative becomes null.
    /// </summary>
    private static MrpOrderDB PurchaseRequest(MrpCreateRequestLineDto line, MrpResultDto row, DateTime deliveryDate, string? warehouse = null, string info = "") => new()
    {
        Typ = PurchaseRequestType,
        Status = OpenStatus,
        ItemCode = row.ItemCode,
        Version = row.ItemVersion,
        Quantity = line.Quantity,
        DeliveryDate = deliveryDate,
        Info = Cut(info, InfoLength),
        CardCode = Text(line.Supplier),
        Price = line.Price ?? 0,
        Currency = Text(line.Currency),
        IsGrossPrice = line.IsGrossPrice ? Yes : No,
        WhsCode = Text(warehouse) ?? Text(row.DefaultWarehouse),
        Project = "",
        BaseType = "",
        BaseDocNum = 0,
        BaseLine = 0,
        BaseLine2 = 0,
        Length = 0,
        Width = 0,
        Height = 0,
        BlanketAgreementNo = line.AgreementNumber is > 0 ? line.AgreementNumber : null,
    };

    /// <summary>
    /// Echoes the line's item, version and action next to the reason, so the caller can match
    /// outcomes to its own lines.
    /// </summary>
    private static MrpRequestLineOutcomeDto Outcome(MrpCreateRequestLineDto line, string reason) =>
        new() { ItemCode = line.ItemCode, ItemVersion = line.ItemVersion, Action = line.Action, Reason = reason };

    /// <summary>
    /// The version is shown only when it is not blank, for example "A100" or "A100 02".
    /// </summary>
    private static string ItemLabel(MrpCreateRequestLineDto line) =>
        string.IsNullOrWhiteSpace(line.ItemVersion) ? line.ItemCode : $"{line.ItemCode} {line.ItemVersion}";

    /// <summary>
    /// The date part of the local clock, used for calendar reads and split slots.
    /// </summary>
    private DateOnly Today() => DateOnly.FromDateTime(timeProvider.GetLocalNow().Date);

    /// <summary>
    /// Normalises optional text: null, empty or whitespace becomes null, anything else is trimmed,
    /// so " W01 " becomes "W01".
    /// </summary>
    private static string? Text(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Keeps at most the first length characters. A 150-character text becomes its first 100;
    /// shorter text is returned unchanged.
    /// </summary>
    private static string Cut(string value, int length) =>
        value.Length <= length ? value : value[..length];

    // The production type and warehouse defaults, refined per item by the warehouse rule
    // of the item's group.
    public async Task<MrpMakeDefaultsDto> GetMakeDefaultsAsync(string? itemCode = null, decimal quantity = 0, CancellationToken ct = default)
    {
        // Both settings are read in one call. Blank values become null through Text.
        var variables = await systemSettings.GetMapAsync([ProductionTypeVariable, ProductionWarehouseVariable]);
        var defaults = new MrpMakeDefaultsDto
        {
            ProductionType = Text(variables.GetValueOrDefault(ProductionTypeVariable)),
            ProductionWarehouse = Text(variables.GetValueOrDefault(ProductionWarehouseVariable)),
        };
        // Without an item code, only the setup defaults are returned, with no bin code or
        // production line.
        var requestedItemCode = Text(itemCode);
        if (requestedItemCode == null)
            return defaults;
        // The setup warehouse is passed on, so it takes priority over the item's default warehouse
        // when building the rule question.
        var rule = await MakeTabRuleAsync(requestedItemCode, quantity, defaults.ProductionWarehouse, ct);
        if (rule != null)
        {
            // A matching rule replaces the setup warehouse and supplies the bin code and
            // production line.
            defaults.ProductionWarehouse = rule.Warehouse;
            defaults.BinCode = Text(rule.BinCode);
            defaults.ProductionLine = Text(rule.ProductionLine);
        }
        return defaults;
    }

    /// <summary>
    /// Checks the split code before touching the database. Only the four listed codes are accepted.
    /// </summary>
    public async Task<IReadOnlyList<MrpSplitSlotDto>> SplitSlotsAsync(MrpSplitSlotsRequestDto request, CancellationToken ct = default)
    {
        if (request.Split is not ("T" or "W" or "2" or "M"))
            throw new InvalidOperationException($"Unknown split '{request.Split}': use T (day), W (week), 2 (two weeks) or M (month).");
        await EnsureScenarioExistsAsync(request.ScenarioId, ct);
        // The run row is the plan the line starts from: quantity, minimum and multiple.
        var row = await RunRowAsync(request.ScenarioId, request.ItemCode, request.ItemVersion, ct);
        var today = Today();
        // Reads the detail lines with the run row's own code and version, not the raw request
        // values, so the filter matches the stored columns.
        var lines = await ItemDetailLinesQuery(request.ScenarioId, row.ItemCode, row.ItemVersion).ToListAsync(ct);
        var workdays = await MrpPlanningEndCalendar.ReadWorkdaysAsync(beasContext.BeasKalenders, today, ct);
        // The slots start from the row's minimum order quantity and order multiple.
        return MrpSplitSlots.Compute(request.Split, today, workdays, lines, row.MinimumOrderQuantity, row.OrderMultiple);
    }

    public async Task<IReadOnlyList<MrpLinkLineDto>> GetLinkLinesAsync(string type, int docEntry, string itemCode, CancellationToken ct = default)
    {
        // Each link type reads open lines of the item from its own document table; an unknown type
        // throws.
        return type switch
        {
            SalesOrderLink => (await SalesOrderLinkLinesQuery(docEntry, itemCode).ToListAsync(ct)).Select(ToLinkLine).ToList(),
            WorkOrderLink => (await WorkOrderLinkLinesQuery(docEntry, itemCode).ToListAsync(ct)).Select(ToLinkLine).ToList(),
            InvoiceLink => (await InvoiceLinkLinesQuery(docEntry, itemCode).ToListAsync(ct)).Select(ToLinkLine).ToList(),
            _ => throw new InvalidOperationException($"Unknown link type '{type}': use {SalesOrderLink} (sales order), {WorkOrderLink} (work order) or {InvoiceLink} (reserve invoice)."),
        };
    }

    /// <summary>
    /// Prices a single item for the planner tab, converted to the buying unit like the pre-assigned
    /// proposals.
    /// </summary>
    public async Task<MrpItemPriceDto> GetPriceAsync(string itemCode, string? supplier, DateTime date, decimal? quantity, int? agreementNumber, CancellationToken ct = default)
    {
        var answer = await itemPrices.GetAsync(new SapItemPriceQuery(
            CardCode: supplier!, ItemCode: itemCode, Date: date, InventoryQuantity: quantity, AgreementNumber: agreementNumber), ct);
        // No price answer returns 0 with no currency instead of throwing.
        if (answer == null)
            return new MrpItemPriceDto { Price = 0, Currency = null };
        // An item missing from Items yields null, which PurchaseUnitPrice treats as a factor of 1.
        var numInBuy = await NumInBuyQuery(itemCode).FirstOrDefaultAsync(ct);
        return new MrpItemPriceDto { Price = PurchaseUnitPrice(answer, numInBuy), Currency = answer.Currency };
    }

    /// <summary>
    /// Saves one purchase request row per tab line, then converts them together into the chosen SAP
    /// document. If the conversion throws, the saved rows are removed and the error passes on.
    /// </summary>
    public async Task<MrpPurchaseResultDto> CreatePurchaseAsync(MrpPurchaseRequestDto request, string currentUser, CancellationToken ct = default)
    {
        await EnsureScenarioExistsAsync(request.ScenarioId, ct);
        var row = await RunRowAsync(request.ScenarioId, request.ItemCode, request.ItemVersion, ct);
        // Nothing is saved until the document kind, lines, item flag and supplier rule all pass.
        ValidatePurchase(request, row);
        // Every row gets the request-level supplier, price, currency, warehouse and info. Dates
        // are used as given because ValidateTabLines already refused past dates.
        var purchaseRows = request.Lines.Select(line => PurchaseRequest(
                TabLine(request.ItemCode, request.ItemVersion, "B", line, request.Supplier, request.Price, request.Currency, request.IsGrossPrice, request.AgreementNumber),
                row, line.DeliveryDate!.Value.Date, request.Warehouse, request.Info ?? ""))
            .ToList();
        // All rows are inserted in one SaveChangesAsync, which fills in their ids.
        var ids = await AddAllAsync(purchaseRows, currentUser, ct);
        // ValidatePurchase already refused undefined values, so the fallback arm is reached only
        // for MrpPurchaseDocument.Request.
        var conversion = new PurchaseDocumentRequestDto
        {
            Kind = request.Document switch
            {
                MrpPurchaseDocument.PurchaseOrder => PurchaseDocumentKind.PurchaseOrder,
                MrpPurchaseDocument.Quotation => PurchaseDocumentKind.Quotation,
                _ => PurchaseDocumentKind.PurchaseRequest,
            },
            Ids = ids,
            Header = null,
        };
        // A plan row never stays behind a failed document, so a retry starts from a clean plan again.
        var document = await ConvertOrRemoveAsync(ids, () => purchaseRequests.CreateDocumentAsync(conversion, currentUser, ct));
        // The document fields come from the conversion result; the request ids are those of the
        // rows just saved.
        return new MrpPurchaseResultDto { RequestIds = ids, DocumentKind = document.Kind, DocumentEntry = document.DocumentEntry, DocumentNumber = document.DocumentNumber };
    }

    // The production request of the make line; with a document it goes on to a
    // work order in SAP. The work order is all-or-nothing like every other creation:
    // the open plan rows are saved first and removed again when SAP refuses.
    public async Task<MrpMakeResultDto> CreateMakeAsync(MrpMakeRequestDto request, string currentUser, CancellationToken ct = default)
    {
        await EnsureScenarioExistsAsync(request.ScenarioId, ct);
        var row = await RunRowAsync(request.ScenarioId, request.ItemCode, request.ItemVersion, ct);
        // Validates lines, item flags, the production type and the link shape before any database
        // lookup on the link.
        ValidateMake(request, row);
        // The same checks the work order page applies on the SAP side, before any request can slip in.
        if (request.Link?.BaseType == InvoiceLink && !await OpenReserveInvoiceQuery(request.Link.BaseDocEntry).AnyAsync(ct))
            throw new InvalidOperationException($"A link of type {InvoiceLink} needs an open A/R reserve invoice.");
        // The live release flag is checked here because the run row does not carry it.
        if ((await NotReleasedItemsAsync([row.ItemCode.Trim()], ct)).Count > 0)
            throw new InvalidOperationException("The item is not released for production.");
        // Trimmed once and shared by every row. ValidateMake already refused a blank value.
        var productionType = request.ProductionType.Trim();
        // Every line shares the request's warehouse, customer, link, bin code and production line.
        // Only quantity and delivery date vary per row.
        var rows = request.Lines.Select(line => ProductionRequest(
                TabLine(request.ItemCode, request.ItemVersion, "M", line),
                row, productionType, line.DeliveryDate!.Value.Date, warehouse: request.Warehouse, customer: request.Customer,
                info: request.Info ?? "", link: request.Link, binCode: request.BinCode, productionLine: request.ProductionLine))
            .ToList();
        // A linked work order would carry the order number SAP assigns next; it must not be taken already.
        if (request.Document != MrpMakeDocument.Request)
            await EnsureMakeOrderNumberIsFreeAsync(rows, ct);
        // Rows are saved before the SAP step so the work order can be built from their ids.
        var ids = await AddAllAsync(rows, currentUser, ct);
        // A plain request stops here and leaves the rows open.
        if (request.Document == MrpMakeDocument.Request)
            return new MrpMakeResultDto { RequestIds = ids };
        // A thrown error removes the open rows inside ConvertOrRemoveAsync; a reported failure or
        // an empty result is backed out just below.
        var result = await ConvertOrRemoveAsync(ids, () => CreateMakeOrderAsync(ids, rows[0], ct));
        // This covers the non-throwing failure: the rows are removed and the reported message, or
        // a generic one, is thrown.
        if (result.Failed != null || result.Created.Count == 0)
        {
            await RemoveOpenRowsAsync(ids);
            throw new InvalidOperationException(result.Failed?.Message ?? "The work order was not created.");
        }
        // Only the first created order is reported, even when several rows produced several work
        // orders.
        var order = result.Created[0];
        return new MrpMakeResultDto { RequestIds = ids, WorkOrderEntry = order.DocEntry, WorkOrderNumber = order.DocNum };
    }

    /// <summary>
    /// rows is never empty here, because ValidateTabLines refused an empty line list.
    /// </summary>
    private async Task EnsureMakeOrderNumberIsFreeAsync(List<MrpOrderDB> rows, CancellationToken ct)
    {
        var first = rows[0];
        // Several rows without a header link are not checked. One row, or several rows linked
        // through the header, are checked against the first row's base document and line.
        if (rows.Count > 1 && !ProductionRequestWorkOrderPayload.LinksHeader(first))
            return;
        // A non-null answer is text that the refusal message starts with.
        var taken = await productionRequests.LinkedOrderNumberInUseAsync(first.BaseType, first.BaseDocEntry, first.BaseLine, ct);
        if (taken != null)
            throw new InvalidOperationException($"{taken} a new work order linked to this line would get the same number. Choose another line, or no link.");
    }

    /// <summary>
    /// Several rows linked through the header become one split order. Otherwise each row becomes
    /// its own work order.
    /// </summary>
    private Task<ProductionRequestWorkOrdersResultDto> CreateMakeOrderAsync(List<int> ids, MrpOrderDB first, CancellationToken ct) =>
        ids.Count > 1 && ProductionRequestWorkOrderPayload.LinksHeader(first)
            ? productionRequests.CreateLinkedSplitOrderAsync(ids, ct)
            : productionRequests.CreateWorkOrdersAsync(new ProductionRequestWorkOrdersRequestDto
            {
                Ids = ids,
                // One work order per request: several rows each become their own order.
                Shape = ProductionRequestShape.Single,
            }, ct);

    /// <summary>
    /// Filters by code only; RunRowAsync then selects the version through the item key.
    /// </summary>
    internal IQueryable<MrpResultDto> RunRowQuery(int scenarioId, string itemCode) =>
        RunRowsQuery(scenarioId).Where(r => r.ItemCode == itemCode);

    internal IQueryable<MrpProposalSizer.DetailLine> ItemDetailLinesQuery(int scenarioId, string itemCode, string itemVersion) =>
        DetailLines(beasContext.MrpDetails.AsNoTracking().Where(d => d.ScenarioId == scenarioId && d.ItemCode == itemCode && d.Version == itemVersion));

    /// <summary>
    /// Open sales order lines of the item, in the order they appear on the document.
    /// </summary>
    internal IQueryable<DocumentLinkLine> SalesOrderLinkLinesQuery(int docEntry, string itemCode) =>
        beasContext.SalesOrderLines.AsNoTracking()
            .Where(l => l.DocEntry == docEntry && l.LineStatus == OpenLineStatus && l.ItemCode == itemCode)
            .OrderBy(l => l.VisOrder)
            .Select(l => new DocumentLinkLine(l.LineNum, l.VisOrder, l.ItemCode, l.Dscription, l.OpenQuantity, l.ShipDate));

    // A reserve invoice's warehouse withdrawal; the doc entry names an open reserve invoice only.
    internal IQueryable<DocumentLinkLine> InvoiceLinkLinesQuery(int docEntry, string itemCode) =>
        beasContext.InvoiceLines.AsNoTracking()
            .Join(OpenReserveInvoiceQuery(docEntry), l => l.DocEntry, invoiceEntry => invoiceEntry, (l, _) => l)
            .Where(l => l.LineStatus == OpenLineStatus && l.ItemCode == itemCode)
            .OrderBy(l => l.VisOrder)
            .Select(l => new DocumentLinkLine(l.LineNum, l.VisOrder, l.ItemCode, l.Dscription, l.OpenQty, l.ShipDate));

    /// <summary>
    /// Yields the entry only when it is an open reserve invoice. It serves both as the existence
    /// check in CreateMakeAsync and as the join filter for invoice lines.
    /// </summary>
    internal IQueryable<int> OpenReserveInvoiceQuery(int docEntry) =>
        beasContext.Invoices.AsNoTracking()
            .Where(i => i.DocEntry == docEntry && i.ReserveInvoice == Yes && i.DocStatus == OpenDocumentStatus)
            .Select(i => i.DocEntry);

    /// <summary>
    /// Material lines of the item in the work order, ordered by position and then BOM line id. The
    /// id later travels as BaseLine2.
    /// </summary>
    internal IQueryable<WorkOrderLinkLine> WorkOrderLinkLinesQuery(int docEntry, string itemCode) =>
        beasContext.WorkOrderMaterials.AsNoTracking()
            .Where(m => m.DocEntry == docEntry && m.ItemCode == itemCode)
            .OrderBy(m => m.LineNumber)
            .ThenBy(m => m.BomLineId)
            .Select(m => new WorkOrderLinkLine(m.LineNumber, m.BomLineId, m.TotalQuantityWarehouseUnit, m.DeliveryDate));

    // The factor between buying and stocking unit; ItemPrice.Price is per stocking unit.
    internal IQueryable<decimal?> NumInBuyQuery(string itemCode) =>
        beasContext.Items.AsNoTracking().Where(i => i.ItemCode == itemCode).Select(i => i.PurchaseConversionFactor);

    /// <summary>
    /// Tracked, unlike the other queries, because RemoveOpenRowsAsync deletes what it returns. A
    /// null or 0 status counts as open.
    /// </summary>
    internal IQueryable<MrpOrderDB> OpenRowsQuery(IReadOnlyCollection<int> ids) =>
        beasContext.MrpOrders.Where(o => ids.Contains(o.Id) && (o.Status == null || o.Status == OpenStatus));

    /// <summary>
    /// Precedence for the warehouse: the setup warehouse, then the item's trimmed default, then "".
    /// A missing item leaves the rule group "".
    /// </summary>
    private async Task<WarehouseRuleMatch?> MakeTabRuleAsync(string itemCode, decimal quantity, string? setupWarehouse, CancellationToken ct)
    {
        var item = await ItemWarehouseDefaultsQuery(itemCode).FirstOrDefaultAsync(ct);
        var warehouse = setupWarehouse ?? Text(item?.DefaultWarehouse) ?? "";
        // The form holds no QC decision: an acceptance section it cannot see must not pick a warehouse.
        var inspection = await WorkOrderQcInspectionPlan.FindAsync(beasContext, itemCode, "", quantity, "", ct);
        // The last argument is true only when the inspection plan lookup returned "".
        var question = new WarehouseRuleQuestion("WONEW", itemCode, item?.RuleGroup?.Trim() ?? "", warehouse, "", "", "", inspection == "");
        return await WorkOrderWarehouseRule.FindAsync(beasContext, question, ct);
    }

    /// <summary>
    /// Yields no row when the item is unknown, which the caller handles with null checks.
    /// </summary>
    internal IQueryable<ItemWarehouseDefaults> ItemWarehouseDefaultsQuery(string itemCode) =>
        beasContext.Items.AsNoTracking().Where(i => i.ItemCode == itemCode)
            .Select(i => new ItemWarehouseDefaults(i.DefaultWarehouse, i.WareHouseRuleCode));

    internal sealed record ItemWarehouseDefaults(string? DefaultWarehouse, string? RuleGroup);

    /// <summary>
    /// Queries by the trimmed code, then picks the version through the item key. When several rows
    /// share a key, the first is used.
    /// </summary>
    private async Task<MrpResultDto> RunRowAsync(int scenarioId, string itemCode, string itemVersion, CancellationToken ct)
    {
        // A missing row throws the same message that the batch validation uses for unknown items.
        var rows = await RunRowQuery(scenarioId, itemCode.Trim()).ToListAsync(ct);
        return RowsByItem(rows).GetValueOrDefault(MrpProposalSizer.ItemKey(itemCode, itemVersion))
            ?? throw new InvalidOperationException("The item is not a directly planned item of this run.");
    }

    /// <summary>
    /// Checks run in order: document kind, lines, purchase flag, then supplier. A plain request may
    /// have no supplier; a purchase order or quotation needs one.
    /// </summary>
    private void ValidatePurchase(MrpPurchaseRequestDto request, MrpResultDto row)
    {
        if (!Enum.IsDefined(request.Document))
            throw new InvalidOperationException($"Unknown document '{request.Document}': {MrpPurchaseDocument.Request}, {MrpPurchaseDocument.PurchaseOrder} or {MrpPurchaseDocument.Quotation}.");
        ValidateTabLines(request.Lines);
        if (!row.IsPurchaseItem)
            throw new InvalidOperationException("The item is not a purchase item.");
        if (request.Document != MrpPurchaseDocument.Request && Text(request.Supplier) == null)
            throw new InvalidOperationException("Supplier required");
    }

    /// <summary>
    /// The link, when present, must be one of the three known types with a positive document entry.
    /// Whether that document exists is checked only for invoice links, in CreateMakeAsync.
    /// </summary>
    private void ValidateMake(MrpMakeRequestDto request, MrpResultDto row)
    {
        if (!Enum.IsDefined(request.Document))
            throw new InvalidOperationException($"Unknown document '{request.Document}': {MrpMakeDocument.Request} or {MrpMakeDocument.WorkOrder}.");
        ValidateTabLines(request.Lines);
        if (!row.IsMake)
            throw new InvalidOperationException("The item is not a Make item.");
        if (row.IsOrderRelated)
            throw new InvalidOperationException("The item is order-related.");
        if (Text(request.ProductionType) == null)
            throw new InvalidOperationException("A production type is required.");
        if (request.Link is { } link && (link.BaseType is not (SalesOrderLink or WorkOrderLink or InvoiceLink) || link.BaseDocEntry <= 0))
            throw new InvalidOperationException($"A link needs the type {SalesOrderLink}, {WorkOrderLink} or {InvoiceLink} and a document.");
    }

    /// <summary>
    /// Unlike the batch path, tab lines dated before today are refused, not moved up. A date of
    /// today passes, whatever its time.
    /// </summary>
    private void ValidateTabLines(IReadOnlyList<MrpRequestLineDto> lines)
    {
        if (lines.Count == 0)
            throw new InvalidOperationException("Enter a quantity: there is nothing to create.");
        var today = timeProvider.GetLocalNow().Date;
        foreach (var line in lines)
        {
            if (line.Quantity <= 0)
                throw new InvalidOperationException("The quantity must be greater than 0.");
            if (line.DeliveryDate == null)
                throw new InvalidOperationException("A delivery date is required.");
            if (line.DeliveryDate.Value.Date < today)
                throw new InvalidOperationException("The delivery date cannot lie in the past.");
        }
    }

    // The proposal rows are saved first and removed again when SAP refuses the document, so the
    // request is all-or-nothing.
    private async Task<List<int>> AddAllAsync(List<MrpOrderDB> rows, string currentUser, CancellationToken ct)
    {
        var createdOn = timeProvider.GetLocalNow().DateTime;
        foreach (var row in rows)
        {
            row.CreatedOn = createdOn;
            row.CreatedBy = currentUser;
        }
        beasContext.MrpOrders.AddRange(rows);
        await beasContext.SaveChangesAsync(ct);
        return rows.Select(r => r.Id).ToList();
    }

    // A document that throws never returned the new document key, so its plan rows and the SAP
    // document would contradict each other: the rows are removed and the error passes through.
    private async Task<T> ConvertOrRemoveAsync<T>(List<int> ids, Func<Task<T>> convert)
    {
        try
        {
            return await convert();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Rethrowing with throw keeps the original exception and stack trace for the caller.
            await RemoveOpenRowsAsync(ids);
            throw;
        }
    }

    // A back-out only removes rows that are still open, never an edited row.
    private async Task RemoveOpenRowsAsync(List<int> ids)
    {
        var rows = await OpenRowsQuery(ids).ToListAsync(CancellationToken.None);
        beasContext.MrpOrders.RemoveRange(rows);
        await beasContext.SaveChangesAsync(CancellationToken.None);
    }

    // One line of the planner tab, the same shape the run rows are confirmed with.
    private static MrpCreateRequestLineDto TabLine(string itemCode, string itemVersion, string action, MrpRequestLineDto line, string? supplier = null, decimal? price = null, string? currency = null, bool isGrossPrice = false, int? agreementNumber = null) =>
        new() { ItemCode = itemCode, ItemVersion = itemVersion, Action = action, Quantity = line.Quantity, DeliveryDate = line.DeliveryDate, Supplier = supplier, Price = price, Currency = currency, IsGrossPrice = isGrossPrice, AgreementNumber = agreementNumber };

    private static MrpLinkLineDto ToLinkLine(DocumentLinkLine line)
    {
        // Up to six decimals with trailing zeros dropped, culture-independent: 12.500 becomes
        // "12.5", and null becomes "".
        var open = line.OpenQuantity?.ToString("0.######", CultureInfo.InvariantCulture) ?? "";
        // The label counts lines from 1 (a null VisOrder counts as 0). Example: VisOrder 0, item
        // A100, description "Bolt", open 12.5 gives "1 · A100 Bolt · 12.5".
        return new MrpLinkLineDto
        {
            BaseLine = line.LineNum,
            BaseLine2 = 0,
            Label = $"{line.VisOrder.GetValueOrDefault() + 1} · {line.ItemCode} {line.Description} · {open}",
            Quantity = line.OpenQuantity,
            Date = line.ShipDate,
        };
    }

    private static MrpLinkLineDto ToLinkLine(WorkOrderLinkLine line) =>
        new()
        {
            BaseLine = line.LineNumber,
            BaseLine2 = line.BomLineId,
            Label = $"Pos {line.LineNumber} · line {line.BomLineId}",
            Quantity = line.Quantity,
            Date = line.DeliveryDate,
        };

    internal sealed record DocumentLinkLine(int LineNum, int? VisOrder, string ItemCode, string? Description, decimal? OpenQuantity, DateTime? ShipDate);

    internal sealed record WorkOrderLinkLine(int LineNumber, int BomLineId, decimal? Quantity, DateTime? DeliveryDate);

    // The defaults and the SAP payload of the transfer request for a buy item.
    public async Task<MrpTransferDefaultsDto> GetTransferDefaultsAsync(int scenarioId, string itemCode, string itemVersion, CancellationToken ct = default)
    {
        // A scenario with no replenishment warehouses gets no From default. An unknown scenario
        // throws inside ReplenishmentWarehousesAsync.
        var replenishment = await ReplenishmentWarehousesAsync(scenarioId, ct);
        if (replenishment.Count == 0)
            return new MrpTransferDefaultsDto { FromWarehouse = null };
        // Only when the run sees replenishment stock is a stocked warehouse preferred.
        string? stocked = null;
        // A stock of exactly 0, including a missing run row for that version, skips the
        // stocked-warehouse query.
        if (await ReplenishmentStockAsync(scenarioId, itemCode, itemVersion, ct) != 0)
            stocked = await StockedWarehousesQuery(itemCode.Trim(), replenishment).FirstOrDefaultAsync(ct);
        // The fallback is the first warehouse in the scenario's configured order.
        return new MrpTransferDefaultsDto
        {
            FromWarehouse = Text(stocked) ?? replenishment[0],
        };
    }

    /// <summary>
    /// Checks run in order: replenishment set, lines, From/To pair, membership of From in the set,
    /// the Buy flag, then existence of both warehouses. Only then is the document posted.
    /// </summary>
    public async Task<MrpTransferResultDto> CreateTransferAsync(MrpTransferRequestDto request, CancellationToken ct = default)
    {
        var replenishment = await ReplenishmentWarehousesAsync(request.ScenarioId, ct);
        if (replenishment.Count == 0)
            throw TransferRefusal("MRP_TRANSFER_NO_REPLENISHMENT_WAREHOUSE", "The MRP scenario names no replenishment warehouse.");
        ValidateTabLines(request.Lines);
        // Refuses a missing or identical pair before any database lookup on warehouses.
        var (from, to) = TransferWarehouses(request);
        // Replaces the user's spelling with the one stored in the scenario, so "w01" becomes "W01"
        // when the set holds "W01".
        var fromWarehouse = ReplenishmentFrom(from, replenishment);
        // Only a buy item travels by transfer request.
        EnsureBuyRow(await RunRowAsync(request.ScenarioId, request.ItemCode, request.ItemVersion, ct));
        await EnsureWarehousesExistAsync(fromWarehouse, to, ct);
        var payload = TransferRequestPayload(request, fromWarehouse, to);
        // The returned JsonDocument is disposed when the method ends through the using
        // declaration.
        using var document = await sapClient.PostAndReadAsync<SapInventoryTransferRequestDto>(TransferRequestsEntity, payload);
        // A success without a readable DocEntry is reported as an error. DocNum may be missing and
        // is then returned as null.
        var entry = DocumentInt(document, "DocEntry") ?? throw new InvalidOperationException(
            "SAP accepted the InventoryTransferRequests document but returned no DocEntry; it may exist without being reported here.");
        return new MrpTransferResultDto { DocumentEntry = entry, DocumentNumber = DocumentInt(document, "DocNum") };
    }

    // The scenario's comma-separated replenishment warehouse set.
    internal IQueryable<string> ReplenishmentWarehouseCodesQuery(int scenarioId) =>
        beasContext.MrpScenarios.AsNoTracking().Where(s => s.Id == scenarioId).Select(s => s.ReplenishmentWarehouseCodes);

    /// <summary>
    /// Returns the replenishment stock of every version of the item; ReplenishmentStockAsync picks
    /// the version.
    /// </summary>
    internal IQueryable<ItemVersionStock> ReplenishmentStockQuery(int scenarioId, string itemCode) =>
        beasContext.MrpResults.AsNoTracking()
            .Where(r => r.ScenarioId == scenarioId && r.ItemCode == itemCode)
            .Select(r => new ItemVersionStock(r.ItemVersion, r.ReplenishmentStock));

    internal sealed record ItemVersionStock(string ItemVersion, decimal? ReplenishmentStock);

    // The replenishment warehouses the item is actually stocked in, deterministic by code.
    internal IQueryable<string> StockedWarehousesQuery(string itemCode, IReadOnlyCollection<string> warehouseCodes) =>
        beasContext.ItemWarehouses.AsNoTracking()
            .Join(beasContext.Warehouses.AsNoTracking(), stock => stock.WhsCode, warehouse => warehouse.WhsCode,
                (stock, warehouse) => new { stock, warehouse })
            .Where(j => j.stock.ItemCode == itemCode && j.stock.OnHand > 0 && warehouseCodes.Contains(j.stock.WhsCode))
            .OrderBy(j => j.stock.WhsCode)
            .Select(j => j.stock.WhsCode);

    /// <summary>
    /// Returns the codes as stored, which EnsureWarehousesExistAsync then compares without regard
    /// to case.
    /// </summary>
    internal IQueryable<string> ExistingWarehousesQuery(IReadOnlyCollection<string> warehouseCodes) =>
        beasContext.Warehouses.AsNoTracking().Where(w => warehouseCodes.Contains(w.WhsCode)).Select(w => w.WhsCode);

    /// <summary>
    /// Take(1) tells "no scenario" (an empty list, which throws) apart from a scenario whose code
    /// list is null (an empty set).
    /// </summary>
    private async Task<IReadOnlyList<string>> ReplenishmentWarehousesAsync(int scenarioId, CancellationToken ct)
    {
        var sets = await ReplenishmentWarehouseCodesQuery(scenarioId).Take(1).ToListAsync(ct);
        if (sets.Count == 0)
            throw new EntityNotFoundException("MRP_SCENARIO", scenarioId);
        // Entries are trimmed, blanks dropped and duplicates removed without regard to case,
        // keeping the first spelling. "W01, w01,,W02" becomes W01, W02.
        return (sets[0] ?? "").Split(WarehouseListSeparator, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    private async Task<decimal> ReplenishmentStockAsync(int scenarioId, string itemCode, string itemVersion, CancellationToken ct)
    {
        // The code is trimmed for the query. The version side is matched after loading.
        var rows = await ReplenishmentStockQuery(scenarioId, itemCode.Trim()).ToListAsync(ct);
        // Only the version half of the item key is used, so it is normalised the same way the run
        // row lookups are.
        var (_, version) = MrpProposalSizer.ItemKey(itemCode, itemVersion);
        var row = rows.FirstOrDefault(row => (row.ItemVersion ?? "").Trim() == version);
        // A missing row or a null stock both give 0.
        return row?.ReplenishmentStock ?? 0;
    }

    private static (string From, string To) TransferWarehouses(MrpTransferRequestDto request)
    {
        // Both sides are trimmed, and blank counts as missing.
        var from = Text(request.FromWarehouse);
        var to = Text(request.ToWarehouse);
        if (from == null || to == null)
            throw TransferRefusal("MRP_TRANSFER_WAREHOUSE_REQUIRED", "Select a From and a To warehouse.");
        // Warehouse codes compare without regard to case, so "W01" and " w01 " are refused as the
        // same warehouse.
        if (string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
            throw TransferRefusal("MRP_TRANSFER_SAME_WAREHOUSE", "From and To warehouse must be different.");
        return (from, to);
    }

    /// <summary>
    /// Returns the set's own spelling of the matching code, used from here on in the payload.
    /// </summary>
    private static string ReplenishmentFrom(string from, IReadOnlyList<string> replenishment)
    {
        var canonical = replenishment.FirstOrDefault(code => string.Equals(code, from, StringComparison.OrdinalIgnoreCase));
        if (canonical == null)
            throw TransferRefusal("MRP_TRANSFER_FROM_NOT_REPLENISHMENT", $"Warehouse '{from}' is not a replenishment warehouse of the MRP scenario.", new() { ["warehouse"] = from });
        return canonical;
    }

    /// <summary>
    /// A null or blank procurement method also fails the "B" comparison.
    /// </summary>
    private static void EnsureBuyRow(MrpResultDto row)
    {
        if (row.ProcurementMethod?.Trim() != BuyProcurementMethod)
        {
            var itemCode = row.ItemCode.Trim();
            throw TransferRefusal("MRP_TRANSFER_ITEM_NOT_BUY", $"Item '{itemCode}' is not procured by buying, so it cannot be transferred here.", new() { ["itemCode"] = itemCode });
        }
    }

    /// <summary>
    /// Both codes are queried together, and From is reported first when both are unknown.
    /// </summary>
    private async Task EnsureWarehousesExistAsync(string from, string to, CancellationToken ct)
    {
        var existing = await ExistingWarehousesQuery([from, to]).ToListAsync(ct);
        // The comparison ignores case, so a stored "W01" satisfies "w01".
        var missing = new[] { from, to }.FirstOrDefault(code => !existing.Contains(code, StringComparer.OrdinalIgnoreCase));
        if (missing != null)
            throw TransferRefusal("MRP_TRANSFER_WAREHOUSE_UNKNOWN", $"Warehouse '{missing}' does not exist.", new() { ["warehouse"] = missing });
    }

    /// <summary>
    /// One transfer line per tab line, all for the same trimmed item. A blank version is sent as
    /// null.
    /// </summary>
    private SapInventoryTransferRequestDto TransferRequestPayload(MrpTransferRequestDto request, string from, string to)
    {
        var version = Text(request.ItemVersion);
        return new SapInventoryTransferRequestDto
        {
            DocDate = SapDate(timeProvider.GetLocalNow().Date),
            DueDate = SapDate(request.Lines.Min(line => line.DeliveryDate!.Value.Date)),
            CardCode = Text(request.Supplier),
            Comments = Text(request.Info),
            FromWarehouse = from,
            ToWarehouse = to,
            StockTransferLines = request.Lines.Select(line => new SapInventoryTransferRequestLineDto
            {
                ItemCode = request.ItemCode.Trim(),
                Quantity = line.Quantity,
                FromWarehouseCode = from,
                WarehouseCode = to,
                U_beas_requestdel = SapDate(line.DeliveryDate!.Value.Date),
                U_beas_ver = version,
            }).ToList(),
        };
    }

    /// <summary>
    /// The message key is the code under SYSTEM.MESSAGES.ERRORS. The same dictionary object is set
    /// as both Params and MessageParams, and it is empty when none is given.
    /// </summary>
    private static BusinessRuleException TransferRefusal(string code, string englishMessage, Dictionary<string, object>? parameters = null)
    {
        var refusalParameters = parameters ?? new Dictionary<string, object>();
        return new(code, $"SYSTEM.MESSAGES.ERRORS.{code}", englishMessage)
        {
            Params = refusalParameters,
            MessageParams = refusalParameters,
        };
    }

    // InvariantCulture and the one constant SAP documents everything with.
    private static string SapDate(DateTime date) => date.ToString(SapDateFormat, CultureInfo.InvariantCulture);

    // JsonElement.TryGetInt32 is strict: a DocEntry or DocNum returned as JSON text or a decimal
    // number is unreadable.
    private static int? DocumentInt(JsonDocument document, string property) =>
        document.RootElement.TryGetProperty(property, out var element) && element.TryGetInt32(out var value) ? value : null;
}
