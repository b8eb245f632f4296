using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Invoice;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.ProductionRequest;
using BeasBusiness.Models.SalesOrder;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Mrp;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using System.Text.Json.Nodes;

namespace BeasBusiness.Services.Implementations.Entities.ProductionRequests;

/// <summary>
/// The Production Requests page: open production requests are MRP order rows with <c>TYPE = 'F'</c>
/// and <c>STATUS</c> empty or <c>0</c>. The page lists them, lets the planner change a request, and
/// turns chosen ones into one work order each, one collective order or one merged order through
/// <see cref="IWorkOrdersRepository.CreateFromSalesOrder"/>, removing the converted requests afterwards.
/// </summary>
public class ProductionRequestsService : IProductionRequestsRepository
{
    /// <summary>TYPE value of a production request.</summary>
    private const string RequestType = "F";
    /// <summary>Setup key holding the BOM item that "merge orders" creates.</summary>
    private const string MergeAssemblySetupKey = "auftr_zusammenfhrg";
    /// <summary>Setup key holding how linked work order numbers are derived.</summary>
    private const string OrderNumberingSetupKey = "auftr_abruf";
    /// <summary>Value of <see cref="OrderNumberingSetupKey"/> for standard numbering.</summary>
    private const string StandardNumbering = "[standard]";
    /// <summary>BaseType of a request grown from a customer invoice (<c>V</c>); everything else is looked up as a sales order.</summary>
    private const string InvoiceBaseType = "V";
    /// <summary>Inventory flag of an item the merged order builds: <c>N</c> = not an inventory item.</summary>
    private const string InventoryItemNo = "N";
    /// <summary>Procurement method M - made in-house.</summary>
    private const string MakeProcurement = "M";
    /// <summary>Message returned by <see cref="CheckMergeAsync"/> when the merge setup is missing,
    /// and thrown when a merge is requested anyway.</summary>
    internal const string MergeNotSetUpMessage = "Before a merge can be carried out, an assembly must be defined (setup auftr_zusammenfhrg)";
    /// <summary>Thrown when another user holds one of the selected rows.</summary>
    internal const string ClaimRefusedMessage = "Another user is converting or has converted one of the selected production requests; refresh the list.";

    private readonly BeasDbContext beasContext;
    private readonly IMrpOrdersRepository mrpOrders;
    private readonly IWorkOrdersRepository workOrders;
    private readonly ISystemSettingsRepository systemSettings;
    private readonly TimeProvider timeProvider;

    public ProductionRequestsService(
        BeasDbContext beasContext,
        IMrpOrdersRepository mrpOrders,
        IWorkOrdersRepository workOrders,
        ISystemSettingsRepository systemSettings,
        TimeProvider timeProvider)
    {
        this.beasContext = beasContext;
        this.mrpOrders = mrpOrders;
        this.workOrders = workOrders;
        this.systemSettings = systemSettings;
        this.timeProvider = timeProvider;
    }

    /// <summary>Every MRP order row of type production request (<c>TYPE = 'F'</c>).</summary>
    public IQueryable<MrpOrderDto> Get() => mrpOrders.Get().Where(o => o.Typ == RequestType);

    /// <summary>A single production request by its <c>ID</c>, or null.</summary>
    public Task<MrpOrderDto?> GetByKeyAsync(int id) => Get().FirstOrDefaultAsync(o => o.Id == id);

    /// <summary>Updates the editable fields of a still-open request (quantity, delivery date,
    /// warehouse, production line, ...) and returns its fresh list row. A request that is not open
    /// reports <see cref="EntityNotFoundException"/>.</summary>
    public async Task<MrpOrderDto> UpdateAsync(int id, ProductionRequestUpdateDto dto, string? currentUser)
    {
        var request = await OpenRequests().FirstOrDefaultAsync(o => o.Id == id)
            ?? throw new EntityNotFoundException("PRODUCTION_REQUEST", id);
        ValidateUpdate(dto);

        // The null-forgiving reads are covered by ValidateUpdate, which has already rejected a
        // missing quantity or date.
        request.Quantity = dto.Quantity!.Value;
        // Stored without its time part, matching the date-only check in validation.
        request.DeliveryDate = dto.DeliveryDate!.Value.Date;
        request.WhsCode = dto.WhsCode;
        request.BinCode = dto.BinCode;
        request.ProductionLine = dto.ProductionLine;
        request.ProductionType = dto.ProductionType;
        request.CardCode = dto.CardCode;
        request.Project = dto.Project;
        request.Info = dto.Info;
        request.AdditionalText = dto.AdditionalText;
        request.Version = dto.Version;
        request.DrawingNumber = dto.DrawingNumber;
        request.ShortVariant = dto.ShortVariant;
        request.Udf1 = dto.Udf1;
        request.Udf2 = dto.Udf2;
        request.Udf3 = dto.Udf3;
        request.Udf4 = dto.Udf4;
        request.ModifiedOn = timeProvider.GetLocalNow().DateTime;
        request.ModifiedBy = currentUser;

        await beasContext.SaveChangesAsync();
        // Re-read through the list query so the caller receives the same shape as the list row.
        return await GetByKeyAsync(id);
    }

    /// <summary>Removes a still-open request; a request that is not open reports
    /// <see cref="EntityNotFoundException"/>.</summary>
    public async Task DeleteAsync(int id)
    {
        var request = await OpenRequests().FirstOrDefaultAsync(o => o.Id == id)
            ?? throw new EntityNotFoundException("PRODUCTION_REQUEST", id);
        beasContext.MrpOrders.Remove(request);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>Whether the merge feature can run, and which assembly item it will build. Allowed
    /// when the setup names an item that exists, is not an inventory item and is made
    /// in-house (<c>ProcurementMethod = 'M'</c>).</summary>
    public async Task<ProductionRequestMergeCheckDto> CheckMergeAsync(CancellationToken ct = default)
    {
        var setups = await systemSettings.GetMapAsync([MergeAssemblySetupKey]);
        var assemblyItem = setups.String(MergeAssemblySetupKey)?.Trim();
        // A blank or missing setup short-circuits without querying the items table.
        var allowed = !string.IsNullOrEmpty(assemblyItem) && await MergeAssemblyQuery(assemblyItem!).AnyAsync(ct);

        return new ProductionRequestMergeCheckDto
        {
            Allowed = allowed,
            AssemblyItem = allowed ? assemblyItem : null,
            Message = allowed ? null : MergeNotSetUpMessage,
        };
    }

    /// <summary>Turns the chosen requests into work orders in the requested shape, then removes the
    /// converted request rows. The selected rows are claimed for the duration of the conversion.</summary>
    public async Task<ProductionRequestWorkOrdersResultDto> CreateWorkOrdersAsync(ProductionRequestWorkOrdersRequestDto request, CancellationToken ct = default)
    {
        var ids = Selection(request.Ids);

        string? assemblyItem = null;
        // The merge setup is checked before any request is loaded, so a missing assembly fails
        // without touching the selection.
        if (request.Shape == ProductionRequestShape.Merge)
        {
            var check = await CheckMergeAsync(ct);
            if (!check.Allowed)
                throw new InvalidOperationException(check.Message);
            // Non-null here because Allowed is only true with a non-empty, existing item.
            assemblyItem = check.AssemblyItem;
        }

        // Loaded in selection order so Single conversion and the payloads keep the caller's
        // sequence; a missing or no longer open id aborts before anything is claimed.
        var requests = await LoadInOrderAsync(ids, ct);

        // Single work orders of linked requests are refused up front when their number is taken,
        // so a colliding conversion fails before it claims or changes anything.
        if (request.Shape == ProductionRequestShape.Single)
            await EnsureLinkedOrderNumbersAreFreeAsync(requests, ct);

        // One item query for the whole selection, no per-row round trips.
        var orderRelatedItems = await OrderRelatedItemsAsync(requests, ct);
        // The claim is taken only after every read-only check has passed, so a refused selection
        // never holds rows; the finally below releases it even when the engine call throws.
        var claim = await MrpOrderClaim.TakeAsync(beasContext, requests, ClaimRefusedMessage, ct);
        try
        {
            return request.Shape switch
            {
                ProductionRequestShape.Single => await CreateSingleOrdersAsync(requests, orderRelatedItems, claim, ct),
                ProductionRequestShape.Collective => await CreateOneOrderAsync(requests, ProductionRequestWorkOrderPayload.Collective(requests, orderRelatedItems), claim, ct),
                ProductionRequestShape.Merge => await CreateOneOrderAsync(requests, ProductionRequestWorkOrderPayload.Merge(requests, orderRelatedItems, assemblyItem!), claim, ct),
                _ => throw new ArgumentException($"Unknown shape {request.Shape}."),
            };
        }
        finally
        {
            await claim.ReleaseAsync();
        }
    }

    /// <summary>Turns the chosen requests into one work order built from
    /// <see cref="ProductionRequestWorkOrderPayload.LinkedSplit"/>. Refused while the number the
    /// first request is linked to is already taken (see <see cref="EnsureSplitOrderNumberIsFreeAsync"/>);
    /// <see cref="IProductionRequestsRepository.LinkedOrderNumberInUseAsync"/> answers that question
    /// beforehand.</summary>
    public async Task<ProductionRequestWorkOrdersResultDto> CreateLinkedSplitOrderAsync(IReadOnlyList<int> ids, CancellationToken ct = default)
    {
        var requests = await LoadInOrderAsync(Selection(ids), ct);

        // Refused while that number is taken.
        await EnsureSplitOrderNumberIsFreeAsync(requests[0], ct);

        var orderRelatedItems = await OrderRelatedItemsAsync(requests, ct);
        var claim = await MrpOrderClaim.TakeAsync(beasContext, requests, ClaimRefusedMessage, ct);
        try
        {
            return await CreateOneOrderAsync(requests, ProductionRequestWorkOrderPayload.LinkedSplit(requests, orderRelatedItems), claim, ct);
        }
        finally
        {
            await claim.ReleaseAsync();
        }
    }

    /// <summary>The message naming the work-order number the given source line is linked to, when
    /// that number is already taken (see <see cref="TakenOrderNumberAsync"/>); null otherwise.</summary>
    public async Task<string?> LinkedOrderNumberInUseAsync(string? baseType, int? baseDocEntry, int? baseLine, CancellationToken ct = default)
    {
        // A throwaway row carrying only the source link, so the same lookup as a real request can
        // run before any request exists.
        var probe = new MrpOrderDB { BaseType = baseType, BaseDocEntry = baseDocEntry, BaseLine = baseLine };
        var number = await TakenOrderNumberAsync(probe, ct);
        return number?.AlreadyExists();
    }

    // -- query building blocks --------------------------------------------------------------------

    /// <summary>The open production requests: <c>TYPE = 'F'</c> with <c>STATUS</c> empty or <c>0</c>.</summary>
    internal IQueryable<MrpOrderDB> OpenRequests() =>
        beasContext.MrpOrders.Where(o => o.Typ == RequestType && (o.Status == null || o.Status == 0));

    /// <summary>The subset of the given item codes that exist in the items table with disposition <c>A</c>.</summary>
    internal IQueryable<string> OrderRelatedItemsQuery(IReadOnlyCollection<string> itemCodes) =>
        beasContext.Items.AsNoTracking()
            .Where(i => itemCodes.Contains(i.ItemCode!) && i.Disposition == "A")
            .Select(i => i.ItemCode!);

    /// <summary>The single assembly the merge will build: the setup item itself, not an inventory
    /// item and made in-house.</summary>
    internal IQueryable<string> MergeAssemblyQuery(string itemCode) =>
        beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode && i.InventoryItem == InventoryItemNo && i.ProcurementMethod == MakeProcurement)
            .Select(i => i.ItemCode!);

    /// <summary>The sales order line a request grew from: the order's number and the line's
    /// one-based position.</summary>
    internal IQueryable<LinkedDocumentLine> SalesOrderLineQuery(int docEntry, int lineNum) =>
        from order in beasContext.SalesOrders.AsNoTracking()
        join line in beasContext.SalesOrderLines.AsNoTracking() on order.DocEntry equals line.DocEntry
        where order.DocEntry == docEntry && line.LineNum == lineNum
        where order.DocNum != null
        select new LinkedDocumentLine(order.DocNum!.Value, (line.VisOrder ?? 0) + 1);

    /// <summary>The invoice line a <c>BaseType 'V'</c> request grew from, built like
    /// <see cref="SalesOrderLineQuery"/>.</summary>
    internal IQueryable<LinkedDocumentLine> InvoiceLineQuery(int docEntry, int lineNum) =>
        from invoice in beasContext.Invoices.AsNoTracking()
        join line in beasContext.InvoiceLines.AsNoTracking() on invoice.DocEntry equals line.DocEntry
        where invoice.DocEntry == docEntry && line.LineNum == lineNum
        where invoice.DocNum != null
        select new LinkedDocumentLine(invoice.DocNum!.Value, (line.VisOrder ?? 0) + 1);

    /// <summary>Work orders already carrying the given number.</summary>
    internal IQueryable<int> WorkOrderNumberQuery(string number) =>
        beasContext.WorkOrders.AsNoTracking().Where(w => w.SalesOrder != null && w.SalesOrder.Trim() == number).Select(w => w.DocEntry);

    /// <summary>Refuses a <see cref="ProductionRequestShape.Single"/> conversion of linked requests
    /// while the numbering setup derives work order numbers from the document line and either two
    /// requests of the batch would get the same number or a work order already carries it.</summary>
    private async Task EnsureLinkedOrderNumbersAreFreeAsync(List<MrpOrderDB> requests, CancellationToken ct)
    {
        // Only requests that ByOrderNumber accepts can receive a document-derived number; unlinked
        // ones are counter-numbered and skipped.
        var linked = requests.Where(r => ProductionRequestWorkOrderPayload.ByOrderNumber(r) != null).ToList();
        if (linked.Count == 0 || !await NumbersByDocumentLineAsync())
            return;

        // Maps each derived number to the first request id that produced it, e.g. two requests on
        // sales order 1200 line 3 both yield "1200-3" and the second is refused.
        var batchNumbers = new Dictionary<string, int>();
        foreach (var request in linked)
        {
            var number = await LinkedOrderNumberAsync(request, ct);
            // A source line that no longer exists yields no derived number, so it cannot collide
            // and is skipped.
            if (number == null)
                continue;

            // no two requests of the batch may produce the same number
            if (batchNumbers.TryGetValue(number.Number, out var other))
                throw new InvalidOperationException(
                    $"Production requests {other} and {request.Id} would both become work order {number.Number}. " +
                    "Convert them as a Collective order (counter-numbered) or convert them one at a time.");
            batchNumbers[number.Number] = request.Id;

            // Checks existing work orders as well as the batch, so a number already issued
            // elsewhere also refuses the whole conversion before anything is claimed.
            if (await WorkOrderNumberQuery(number.Number).AnyAsync(ct))
                throw new InvalidOperationException(
                    $"{number.AlreadyExists()} the engine would give production request {request.Id} the same number. " +
                    "Convert it as a Collective order (counter-numbered) or delete the request.");
        }
    }

    /// <summary>Refuses a <i>split</i> order while the number the first request is linked to is
    /// already taken.</summary>
    private async Task EnsureSplitOrderNumberIsFreeAsync(MrpOrderDB first, CancellationToken ct)
    {
        var number = await TakenOrderNumberAsync(first, ct);
        if (number != null)
            throw new InvalidOperationException(
                $"{number.AlreadyExists()} the engine would give the new work order the same number.");
    }

    /// <summary>The number a request would be granted, when a work order already carries it; null
    /// when the request is not linked, the numbering setup does not derive numbers from the
    /// document line, the source line is gone, or the number is free.</summary>
    private async Task<LinkedOrderNumber?> TakenOrderNumberAsync(MrpOrderDB request, CancellationToken ct)
    {
        if (ProductionRequestWorkOrderPayload.ByOrderNumber(request) == null || !await NumbersByDocumentLineAsync())
            return null;

        var number = await LinkedOrderNumberAsync(request, ct);
        // The document line is read first; a missing line or a free number both return null.
        return number != null && await WorkOrderNumberQuery(number.Number).AnyAsync(ct) ? number : null;
    }

    /// <summary><c>true</c> while the <c>auftr_abruf</c> setup is empty or <c>[standard]</c>.</summary>
    private async Task<bool> NumbersByDocumentLineAsync()
    {
        var setups = await systemSettings.GetMapAsync([OrderNumberingSetupKey]);
        var mode = setups.String(OrderNumberingSetupKey)?.Trim();
        // Compared case-insensitively and after trimming, so " [Standard] " also counts as
        // standard numbering.
        return string.IsNullOrEmpty(mode) || mode.Equals(StandardNumbering, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The work order number a request's converted order would carry -
    /// <c>[document number]-[line]</c> derived from the sales order or invoice line, or null when
    /// that line is gone.</summary>
    private async Task<LinkedOrderNumber?> LinkedOrderNumberAsync(MrpOrderDB request, CancellationToken ct)
    {
        var invoice = request.BaseType == InvoiceBaseType;
        // BaseLine of null is looked up as line 0; BaseDocEntry must be set, which ByOrderNumber
        // having accepted the request is relied on to guarantee.
        var line = await (invoice
                ? InvoiceLineQuery(request.BaseDocEntry!.Value, request.BaseLine ?? 0)
                : SalesOrderLineQuery(request.BaseDocEntry!.Value, request.BaseLine ?? 0))
            .FirstOrDefaultAsync(ct);

        // Document is the word used in the error text, matching the table the line was found in.
        return line == null ? null : new LinkedOrderNumber(line, invoice ? "invoice" : "sales order");
    }

    // -- helpers ---------------------------------------------------------------------------------

    private static List<int> Selection(IEnumerable<int>? ids)
    {
        // Duplicate ids are collapsed so a row is never claimed or removed twice; null and empty
        // both end in the error below.
        var distinct = (ids ?? []).Distinct().ToList();
        if (distinct.Count == 0)
            throw new ArgumentException("Select at least one production request.");
        return distinct;
    }

    /// <summary>Editable-field validation: Version and ShortVariant are free format and left
    /// unchecked; the quantity must be positive and the delivery date may not lie before today.</summary>
    private void ValidateUpdate(ProductionRequestUpdateDto dto)
    {
        // The pattern rejects null, zero and negative quantities in one test.
        if (dto.Quantity is null or <= 0)
            throw new ArgumentException("Quantity must be greater than zero.");
        if (dto.DeliveryDate is null)
            throw new ArgumentException("A delivery date is required.");

        var today = timeProvider.GetLocalNow().Date;
        // Compares dates only, so a delivery date of today is accepted whatever its time of day.
        if (dto.DeliveryDate.Value.Date < today)
            throw new ArgumentException("The delivery date cannot lie in the past.");
    }

    /// <summary>The selection in the caller's order, each an open request; an id that is unknown,
    /// converted or deleted aborts the whole batch.</summary>
    private async Task<List<MrpOrderDB>> LoadInOrderAsync(List<int> ids, CancellationToken ct)
    {
        var found = await OpenRequests()
            .Where(o => ids.Contains(o.Id))
            .ToDictionaryAsync(o => o.Id, ct);

        foreach (var id in ids)
            if (!found.ContainsKey(id))
                throw new InvalidOperationException($"Production request {id} no longer exists");

        // Rebuilt from the id list rather than the dictionary so the result follows the caller's
        // order.
        return ids.Select(id => found[id]).ToList();
    }

    /// <summary>The subset of the item codes of linked requests (<c>BaseDocEntry</c> above zero)
    /// that <see cref="OrderRelatedItemsQuery"/> returns. One query per conversion, not per row.</summary>
    private async Task<IReadOnlySet<string>> OrderRelatedItemsAsync(List<MrpOrderDB> requests, CancellationToken ct)
    {
        var itemCodes = requests
            .Where(r => r.BaseDocEntry.GetValueOrDefault() > 0 && r.ItemCode != null)
            .Select(r => r.ItemCode!)
            .Distinct()
            .ToList();
        if (itemCodes.Count == 0)
            return new HashSet<string>();

        return (await OrderRelatedItemsQuery(itemCodes).ToListAsync(ct)).ToHashSet();
    }

    /// <summary><see cref="ProductionRequestShape.Single"/>: one engine call and one work order per
    /// request, in the caller's selection order. Requests converted before a failure keep their
    /// work orders and are removed from the list; the rest stay for a retry.</summary>
    private async Task<ProductionRequestWorkOrdersResultDto> CreateSingleOrdersAsync(List<MrpOrderDB> requests, IReadOnlySet<string> orderRelatedItems, MrpOrderClaim claim, CancellationToken ct)
    {
        var result = new ProductionRequestWorkOrdersResultDto();
        foreach (var request in requests)
        {
            var payload = ProductionRequestWorkOrderPayload.Single(request, orderRelatedItems);
            int docEntry;
            try
            {
                // A failure on the first request has nothing converted yet, so the filter lets it
                // propagate as a plain error; after at least one success the failure is recorded
                // and the loop stops, keeping the earlier work orders.
                docEntry = await workOrders.CreateFromSalesOrder(ProductionRequestWorkOrderPayload.ToEngineJson(payload), ct);
            }
            catch (Exception e) when (result.Created.Count > 0 && e is not OperationCanceledException)
            {
                result.Failed = new ProductionRequestFailureDto { RequestId = request.Id, Message = e.Message };
                break;
            }

            // this request's order exists; its claim is settled
            claim.Settle([request]);
            result.Created.Add(await RemoveConvertedAsync(docEntry, [request]));
        }
        return result;
    }

    /// <summary>One engine call for the whole selection (<see cref="ProductionRequestShape.Collective"/>,
    /// <see cref="ProductionRequestShape.Merge"/> and the split order). On failure the selection
    /// stays untouched.</summary>
    private async Task<ProductionRequestWorkOrdersResultDto> CreateOneOrderAsync(List<MrpOrderDB> requests, JsonObject payload, MrpOrderClaim claim, CancellationToken ct)
    {
        var docEntry = await workOrders.CreateFromSalesOrder(ProductionRequestWorkOrderPayload.ToEngineJson(payload), ct);
        // Settled only after the engine returned a document entry; if the call throws, nothing is
        // settled and the whole selection is released unchanged.
        claim.Settle(requests);

        var result = new ProductionRequestWorkOrdersResultDto();
        result.Created.Add(await RemoveConvertedAsync(docEntry, requests));
        return result;
    }

    /// <summary>Removes the converted request rows and names the result with the new work order's
    /// SALES_ORDER number.</summary>
    private async Task<ProductionRequestWorkOrderDto> RemoveConvertedAsync(int docEntry, List<MrpOrderDB> converted)
    {
        // Removal and save happen per created order, so in Single mode each successful conversion
        // is persisted before the next engine call.
        beasContext.MrpOrders.RemoveRange(converted);
        await beasContext.SaveChangesAsync();

        // The work order is read back without tracking to report the number it was actually given;
        // DocNum stays null if no row is found.
        var docNum = await beasContext.WorkOrders.AsNoTracking()
            .Where(w => w.DocEntry == docEntry)
            .Select(w => w.SalesOrder)
            .FirstOrDefaultAsync();

        return new ProductionRequestWorkOrderDto
        {
            DocEntry = docEntry,
            DocNum = docNum,
            RequestIds = converted.Select(r => r.Id).ToList(),
        };
    }

    /// <summary>The number a linked conversion is granted, printed as <c>[number]-[line]</c>, used
    /// for the collision guards and their error messages.</summary>
    private sealed record LinkedOrderNumber(LinkedDocumentLine Line, string Document)
    {
        /// <summary>
        /// Example: sales order 1200, line with VisOrder 2 gives line position 3 and the number
        /// "1200-3".
        /// </summary>
        public string Number => $"{Line.DocNum}-{Line.Line}";

        public string AlreadyExists() =>
            $"Work order {Number} for {Document} {Line.DocNum} line {Line.Line} already exists;";
    }
}
