/*
 * Resolves the parts of an inventory transaction line (item, warehouse, batch and production
 * context) into results that carry either the resolved value or a refusal key with a detail
 * argument, so a bad line can be rejected before anything is booked. After a document is booked,
 * bin book-ins for BEAS-managed lines run one at a time, and each failure is collected rather than
 * thrown. A separate public lookup returns an item's descriptive flags with its default account
 * and warehouse. Item and warehouse checks go through finder helpers, and the context check reads
 * the nullable work-order ids on the origin.
 */
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{





    private sealed partial record ResolvedBatch(int SysNumber, string BatchNumber, string? SerialNumber, string? BeasKey, string? Version = null);

    private sealed partial record NewBatchDates;
    /// <summary>A line's batch, resolved against a movement that takes stock out.</summary>
    private async Task<Resolution<ResolvedBatch>> ResolveExistingBatchAsync(ResolvedItem item, string? requested, CancellationToken ct)
    {
        // Blank input counts as no batch. Anything longer than 36 characters is refused before any
        // lookup, and the limit is passed as the message detail.
        var number = EmptyToNull(requested);
        if (number?.Length > 36) { return Refuse<ResolvedBatch>("INVENTORY_TRANSACTIONS.REFUSED_BATCH_TEXT_TOO_LONG", 36.ToString()); }
        // A serial-managed item takes no batch text here, so any supplied number is refused with
        // the item code.
        if (number is not null && item.SerialManaged) { return Refuse<ResolvedBatch>("INVENTORY_TRANSACTIONS.REFUSED_BATCH_NOT_NEEDED", item.ItemCode); }
        // The lookup runs only for a batch-managed item that has a number. Otherwise batch stays
        // null and the branches below decide the result.
        var batch = item.SerialManaged || number is null ? null : await FindExistingBatchAsync(item, number, ct);
        // There are three outcomes. A found batch resolves with its system number and price unit.
        // A number that matched nothing is refused with "item/number" as detail, for example
        // "A100/L7". No number at all resolves to system number 0.
        return batch is not null ? Resolution<ResolvedBatch>.Resolved(new ResolvedBatch(batch.SysNumber, batch.BatchNumber, null, null, null, batch.PriceUnit))
        : number is not null ? Refuse<ResolvedBatch>("INVENTORY_TRANSACTIONS.REFUSED_NO_BATCH", item.ItemCode + "/" + number)
        : Resolution<ResolvedBatch>.Resolved(new ResolvedBatch(0, null, null, null, null));
    }

    /// <summary>
    /// Serial-managed items are looked up as a serial with empty extra criteria and mapped into the
    /// same ExistingBatch shape. Other items go straight to the batch finder.
    /// </summary>
    private async Task<ExistingBatch?> FindExistingBatchAsync(ResolvedItem item, string number, CancellationToken ct) =>
        item.SerialManaged
            ? await FindSerialAsync(item.ItemCode, new SerialLookup(item.ItemCode, number, "", "", ""), ct) is { } serial
                ? new ExistingBatch(serial.SysNumber, serial.BatchNumber, serial.PriceUnit)
                : null
            : await FindBatchAsync(item.ItemCode, number, ct);

    /// <summary>
    /// Checks run in order: unknown code, then the "Y" lock flag. Last, and only for movements that
    /// take stock out, a bin-managed warehouse without a default bin is refused. The resolved
    /// warehouse keeps its bin flag and default bin.
    /// </summary>
    private async Task<Resolution<ResolvedWarehouse>> ResolveWarehouseAsync(string warehouse, bool putsIn, CancellationToken ct) =>
        await FindWarehouseAsync(warehouse, ct) is not { } row ? Resolution<ResolvedWarehouse>.Refused("INVENTORY_TRANSACTIONS.REFUSED_NO_WAREHOUSE", warehouse)
        : row.Locked == "Y" ? Resolution<ResolvedWarehouse>.Refused("INVENTORY_TRANSACTIONS.REFUSED_WAREHOUSE_LOCKED", warehouse)
        : !putsIn && row.BeasBins == "Y" && string.IsNullOrEmpty(row.DefaultBin) ? Resolution<ResolvedWarehouse>.Refused("INVENTORY_TRANSACTIONS.REFUSED_NO_DEFAULT_BIN", warehouse)
        : Resolution<ResolvedWarehouse>.Resolved(new ResolvedWarehouse(row.Code, row.BeasBins == "Y", row.DefaultBin));

    /// <summary>An item by its code, falling back to a barcode; refuses when neither names one SAP knows.</summary>
    private async Task<Resolution<ResolvedItem>> ResolveItemAsync(LineInput input, CancellationToken ct)
    {
        var code = EmptyToNull(input.ItemCode);
        // The code lookup runs first. The barcode lookup only runs when it found nothing and a
        // code was given, so an item code wins over a matching barcode.
        var trimmed = code is null ? null : await FindItemByCodeAsync(code, ct);
        var byBarcode = trimmed is not null || code is null ? null : await FindItemByBarcodeAsync(code, ct);
        var found = trimmed ?? byBarcode;
        // The tuple pattern only needs a found row, because description and quantity bind any
        // value, null included. The name prefers the row's foreign name, then the trimmed input
        // text, then empty. On refusal, a missing code or description gives the plain key;
        // otherwise the detail reads "code - description".
        return (found, code, input.ItemDescription?.Trim(), input.Quantity) is ({ } row, _, var description, var quantity)
            ? Resolution<ResolvedItem>.Resolved(
                new ResolvedItem(row.ItemCode, string.IsNullOrEmpty(row.FrgnName) ? description ?? string.Empty : row.FrgnName, row.BeasVersion, row.DefaultWarehouse,
                    row.SerialManaged, quantity, EmptyToNull(input.ProjectCode), EmptyToNull(input.CostCenter)))
            : Resolution<ResolvedItem>.Refused(code is null || description is null ? "INVENTORY_TRANSACTIONS.REFUSED_NO_ITEM" : "INVENTORY_TRANSACTIONS.REFUSED_NO_ITEM_AT", code is null ? "" : $"{code} - {description}");
    }

        /// <summary>Validates the parent item and transaction data, and resolves the BEAS origin when the document arrived through a
        /// material reservation.</summary>
        private async Task<Resolution<TransactionContext>> ResolveContextAsync(
            TransactionOrigin origin,
            CancellationToken ct)
        {
            // With none of the three work-order ids set, the line is a plain movement. Its type is
            // trimmed and upper-cased, defaults to "M", and carries no owner.
            if (origin.WorkOrderId == null && origin.PositionId == null && origin.BomLineId == null)
            {
                return Resolution<TransactionContext>.Ok(
                    new TransactionContext(origin.TransactionType?.Trim()?.ToUpperInvariant() ?? "M", null));
            }

            // A production material is tied to its bill-of-materials row. The line only
            // optionally says which reservation consumed that material.
            var workOrderId = origin.WorkOrderId.GetValueOrDefault();
            var positionId = origin.PositionId.GetValueOrDefault();
            var bomLineId = origin.BomLineId.GetValueOrDefault();
            // Once any id is given, all three must be positive. A missing one becomes 0 through
            // GetValueOrDefault and is refused here.
            if (workOrderId <= 0 || positionId <= 0 || bomLineId <= 0)
                return Resolution<TransactionContext>.No(
                    "INVENTORY_TRANSACTIONS.REFUSED_REQUIRED_FIELDS");

            // The type must parse, ignoring case, as a procedure-step type that allows component
            // back-flush. Any other value, null included, is refused.
            if (!Enum.TryParse(origin.TransactionType, ignoreCase: true, out ProcedureStepTransactionType procedureStepType)
                || !ProcedureStepTransaction.CanBackFlushComponentOrder(procedureStepType))
                return Resolution<TransactionContext>.No(
                    "INVENTORY_TRANSACTIONS.REFUSED_WORK_ORDER_TRANSACTION");

            // The BOM must have a direct member row and the reservation must belong to
            // the same work-order position and material.
            var materialItem = await FindMaterialItemAsync(workOrderId, positionId, bomLineId, ct);
            // The detail names the work order and position, for example "WO 12 POS-3".
            if (materialItem == null)
                return Resolution<TransactionContext>.No(
                    $"INVENTORY_TRANSACTIONS.REFUSED_RESERVATION_NOT_FOUND:WO {workOrderId} POS-{positionId}".AsDetail());

            // A resolved production line always gets type "E", whatever type was requested, plus
            // an owner built from the three ids and the material item found.
            return Resolution<TransactionContext>.Ok(new TransactionContext(
                "E",
                new WorkOrderReservationOwner(workOrderId, positionId, bomLineId),
                materialItem));
        }

        /// <summary>Books each BEAS-managed line into its bin through the service bin location.</summary>
        private async Task<List<InventoryTransactionBinBookingErrorDto>> BookBeasBinsAsync(
            int objectType,
            string document,
            int documentEntry,
            IReadOnlyList<BeasBinMovement> movements)
        {
            // An empty list returned at the end means every bin book-in succeeded.
            var errors = new List<InventoryTransactionBinBookingErrorDto>();

            // The lease context lives only in BEAS - SAP has no equivalent for it.
            var leaseContexts = await LeaseContextOptInRepository.GetEnabledInputSettingsAsync(beasContext).ConfigureAwait(false);

            // Movements are processed in order, one awaited call each. A failure on one is
            // recorded and does not stop the rest.
            foreach (var m in movements)
            {
                // The lot number is the batch, or the serial when there is no batch. The lease
                // context to create is looked up per line against the settings fetched once before
                // the loop.
                var prepareRequest = new ServiceBinLocation.PrepareBinLocationRequest(
                    vBinAbsEntry: 0,
                    vWarehouse: m.Warehouse,
                    vBinCode: m.BinCode,
                    vItemCode: m.Line.ItemCode,
                    vItemDescription: m.Line.ItemDescription,
                    vLotNumber: m.Line.BatchNumber ?? m.Line.SerialNumber,
                    vSysNumber: m.Line.SysNumber,
                    vObjType: objectType,
                    vDocEntry: documentEntry,
                    vDocNumber: 0,
                    vLineNum: m.LineNumber,
                    vQuantity: m.Line.Quantity,
                    vHideItems: false,
                    vIsProductionIssue: false,
                    vRCOption: "0",
                    vAccountingDocumentType: 1,
                    vbeasCalcFactor: 0,
                    p_id_item: null,
                    p_id_batch: null,
                    p_id_serial: null,
                    p_id_doc: null,
                    p_id_doc_position: null,
                    p_id_ware: null,
                    p_id_bin: null,
                    p_id_doc_state: null,
                    unit_and_pack_unit_on_the_spot: null,
                    p_to_booking: true,
                    p_bom_type: null,
                    p_leaseContextToCreate: await LeaseContextOptInRepository
                        .FindContextToCreateAsync(beasContext, leaseContexts, m.Line.ItemCode, m.Line.BatchNumber ?? m.Line.SerialNumber)
                        .ConfigureAwait(false),
                    p_leaseContextToValidate: 0);

                string errorMessage = null;
                try
                {
                    // The service call commits its own transaction, so the document is
                    // already booked whether or not the bin book-in succeeded.
                    await ServiceBinLocation.PrepareItemInBinLocation(beasContext, prepareRequest).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // The exception message becomes the reported error, and the log entry adds the
                    // bin and warehouse.
                    errorMessage = ex.Message;
                    logger.LogError(ex, "Bin book-in into '{BinCode}' of warehouse '{Warehouse}' failed.", m.BinCode, m.Warehouse);
                }

                if (errorMessage != null)
                {
                    // Each failure is reported with the item, warehouse, bin and quantity, so the
                    // caller can tell which line still needs a manual book-in.
                    errors.Add(new InventoryTransactionBinBookingErrorDto
                    {
                        ItemCode = m.Line.ItemCode,
                        WarehouseCode = m.Warehouse,
                        BinCode = m.BinCode,
                        Quantity = m.Line.Quantity,
                        ErrorMessage = errorMessage
                    });
                }
            }

            return errors;
        }

  	
  	public async Task<InventoryTransactionItemDefaultsDto> GetDefaultAccountAndWhsAsync(string? itemCode, bool takesOut, CancellationToken ct=default)
  	{
  		
  		// Null and whitespace-only codes both become empty and throw before any query runs.
  		var code = (itemCode??"").Trim();
	  	if (code=="")
		 	throw new EntityNotFoundException("EMPTY_ITEM_CODE");
	  	
	  	// The read uses no change tracking and matches the trimmed code exactly. BarCode is filled
	  	// with the item code.
	  	var dto = await (
			from i in beasContext.Items.AsNoTracking()
			where i.ItemCode==code
			select new InventoryTransactionItemDefaultsDto
			{
				BarCode=i.ItemCode,
				Description=i.ItemName,
				ExemptIVA=i.ExemptIva,
				Salable=i.Salable,
				Purchaseable=i.Purchaseable,
				Inventory=i.InventoryItem,
			}).FirstOrDefaultAsync(ct);
		
		// An unknown code throws with the code as detail instead of returning null.
		if (dto==null)
		 	throw new EntityNotFoundException("ITEM", code);
		
		// takesOut picks which of the two account helpers runs for this item.
		var accountCode = takesOut
			?await Jdn_MonCtaSalida(code, ct)
			:await Jdn_MonCtaEntrada(code, ct);
		
		// The warehouse comes from one helper, whatever the direction.
		var whsCode = await Jdn_WhsCodeX(code, ct);
			
		// Account and warehouse are set after the query because they come from separate lookups,
		// not from the item row.
		dto.AccountCode=accountCode;
		dto.WarehouseCode=whsCode;
		
	 	return dto;
  	}
}
