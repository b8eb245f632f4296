using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Services.Implementations.Entities.QcBatchesToVerify;
using BeasBusiness.Services.Implementations.Entities.QcOrders;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation;

public partial class QcOrderCreationService : IQcOrderCreationRepository
{
    /// <summary>
    /// Creates QC orders for every ready batch in one pass.
    ///
    /// A single bad line never takes the pass down with it: a refusal on one order is
    /// worded by <paramref name="describeRefusal"/>, reported back in Failed, and the loop
    /// moves on. Only a cancellation ends the pass early.
    /// </summary>
    public async Task<QcOrdersFromBlockedBatchesResultDto> CreateForBlockedBatchesAsync(
        string? currentUser,
        Func<Exception, string> describeRefusal)
    {
        var batchesService = new QcBatchesToVerifyService(this.beasContext);
        // The sort by item, batch and warehouse fixes the order of creation and of the Created and
        // Failed lists from one run to the next.
        var ready = await batchesService.Get()
            .Where(row => row.Ok == 1)
            .OrderBy(row => row.ItemCode)
            .ThenBy(row => row.DistNumber)
            .ThenBy(row => row.WhsCode)
            .Select(row => new QcOrderFromBatchRequestDto
            {
                ItemCode = row.ItemCode,
                DistNumber = row.DistNumber,
                WhsCode = row.WhsCode
            })
            .ToListAsync();

        var created = new List<QcOrderFromBlockedBatchDto>();
        var failed = new List<QcOrderFromBlockedBatchDto>();

        foreach (var batch in ready)
        {
            try
            {
                var result = await CreateFromBatchAsync(batch, currentUser);
                created.Add(ToBlockedBatchResult(batch, result.ChargeId, result.DocEntry));
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                failed.Add(ToBlockedBatchResult(batch, null, null, describeRefusal(ex)));
            }
            finally
            {
                // Clearing the tracker after every batch, success or failure, stops entities left
                // over from a refused order from being saved again with the next batch's changes.
                this.beasContext.ChangeTracker.Clear();
            }
        }

        return new QcOrdersFromBlockedBatchesResultDto
        {
            CreatedCount = created.Count,
            FailedCount = failed.Count,
            Created = created,
            Failed = failed
        };
    }

    /// <summary>
    /// Writes the QC orders of one stock-bearing transaction line. A line with a batch number
    /// keys its charge off that batch (unless orders are made per line); any other line keys
    /// it off the document entry and line number. A line without an applicable inspection
    /// plan writes nothing.
    /// </summary>
    private async Task<DocumentLineOrders> WriteLineOrdersAsync(
        QcOrderFromInventoryDocumentRequest request,
        QcOrderInventoryDocumentLine line,
        DocumentQcSettings settings,
        QcOrderCreatorStamp.Creator creator,
        string currentUser)
    {
        var orderType = request.OrderType;
        var itemCode = line.ItemCode.Trim();
        var warehouseCode = line.WarehouseCode.Trim();

        var plan = await this.ResolveDocumentLinePlanAsync(orderType, request.DocumentDate, line, settings, true);
        if (plan is null) return DocumentLineOrders.None;

        var (planMatch, origin, planSource) = plan;
        // A batch number that is empty or only whitespace counts as no batch.
        var batchNumber = string.IsNullOrWhiteSpace(line.BatchNumber) ? null : line.BatchNumber.Trim();
        // Order type "W" takes the prefix "I"; any other type is used as it stands.
        var chargePrefix = orderType == PurchaseReceiptOrderType ? PurchaseReceiptChargeIdPrefix : orderType;
        // Setting "e" makes orders per line, so even a batch line then gets a document-keyed
        // charge. For example, order type "W", entry 120 and line 3 give "I120/3".
        var chargeId = batchNumber is not null && settings.OrderPerBatch != OrderPerLine
            ? BatchChargeIdPrefix + batchNumber
            : $"{chargePrefix}{request.DocEntry}/{line.LineNum}";

        var item = await this.beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => new ItemHeaderFields(
                i.ItemName,
                i.InventoryUoMCode,
                i.DrawingNumber,
                i.IVersionCode))
            .FirstOrDefaultAsync()
            ?? throw new InvalidOperationException($"Item '{itemCode}' was not found.");

        var context = new DocumentOrderContext(
            request,
            line,
            orderType,
            itemCode,
            warehouseCode,
            batchNumber,
            origin,
            item,
            planMatch,
            settings.OrderPerBatch,
            planSource == "W" || planMatch.Plan.TransferOnAllWhs == 1);

        return await this.WriteDocumentOrdersAsync(context, chargeId, creator, currentUser);
    }
}
