using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Models.CustomField;
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService : IInventoryTransactionsRepository
{
    /// <summary>Resolves one transfer line: item, source warehouse, batch and bin, then the
    /// destination warehouse and bin. A line whose source and destination are the same location
    /// is refused.</summary>
    private async Task<Resolution<ResolvedTransferLine>> ResolveTransferLineAsync(
        StockTransferLineRequestDto request,
        TransactionContext transaction,
        CancellationToken ct)
    {
        (string RuleCode, string Detail)? textRefusal = RefuseLineTexts(request.Notes, null, null);
        // Text checks run before any lookup, so a bad note refuses without touching the database.
        if (textRefusal is { } texts)
            return Resolution<ResolvedTransferLine>.Refused(texts.RuleCode, texts.Detail);

        Resolution<ResolvedItem> item = await ResolveItemAsync(
            new LineInput(request.ItemCode, request.ItemDescription, request.Version, request.Quantity,
                request.ProjectCode, request.CostCenter), ct);
        if (item.Refusal is not null)
            return Resolution<ResolvedTransferLine>.From(item.Refusal);

        Resolution<ResolvedWarehouse> from = await ResolveLineWarehouseAsync(
            request.FromWarehouseCode, item.Value, putsIn: false, ct);
        if (from.Refusal is not null)
            return Resolution<ResolvedTransferLine>.From(from.Refusal);

        // Batch first: a line of a batch-managed item must name its batch, and a named batch must
        // exist. The bin then has to carry that batch's stock for exactly this item.
        Resolution<ResolvedBatch> batch = await ResolveExistingBatchAsync(item.Value, request.BatchNumber, ct);
        if (batch.Refusal is not null)
            return Resolution<ResolvedTransferLine>.From(batch.Refusal);

        Resolution<ResolvedBin> fromBin = await ResolveBinAsync(
            from.Value, request.FromBinCode, takesOut: true, ct);
        if (fromBin.Refusal is not null)
            return Resolution<ResolvedTransferLine>.From(fromBin.Refusal);

        // A blank or whitespace destination becomes "" here, so the required-warehouse refusal and
        // the lookup below see a single form.
        string toCode = EmptyToNull(request.ToWarehouseCode) ?? "";
        if (toCode.Length == 0)
            return Resolution<ResolvedTransferLine>.Refused(
                "INVENTORY_TRANSACTIONS.REFUSED_TO_WAREHOUSE_REQUIRED", item.Value.ItemCode);
        // The destination takes stock in, so a warehouse locked for receipts is refused there.
        Resolution<ResolvedWarehouse> to = await ResolveWarehouseAsync(toCode, putsIn: true, ct);
        if (to.Refusal is not null)
            return Resolution<ResolvedTransferLine>.From(to.Refusal);

        // Stock goes into the destination bin, unlike the source bin.
        Resolution<ResolvedBin> toBin = await ResolveBinAsync(to.Value, request.ToBinCode, takesOut: false, ct);
        if (toBin.Refusal is not null)
            return Resolution<ResolvedTransferLine>.From(toBin.Refusal);

        // The location is refused only when warehouse and bin both match, so a move between two
        // bins of one warehouse passes; when neither side uses bins, both bin codes are equal and
        // matching warehouses alone refuse.
        if (from.Value.Code == to.Value.Code && fromBin.Value.Code == toBin.Value.Code)
        {
            // The detail names the bin only when there is one, e.g. "W1 · B-03" or just "W1".
            string where = toBin.Value.Code.Length > 0
                ? to.Value.Code + " · " + toBin.Value.Code
                : to.Value.Code;
            return Resolution<ResolvedTransferLine>.Refused(
                "INVENTORY_TRANSACTIONS.REFUSED_TRANSFER_SAME_LOCATION", where);
        }

        // The work-order reference rides on the line's own fields and is checked against the
        // transaction's material.
        Resolution<ResolvedLine> resolvedLine = RefuseMaterialMismatch(
            Compose(item.Value, from.Value, fromBin.Value, batch.Value, null) with
            {
                WorkOrder = transaction.WorkOrder,
                Notes = EmptyToNull(request.Notes),
            },
            transaction.MaterialItemCode);
        return resolvedLine.Refusal is not null
            ? Resolution<ResolvedTransferLine>.From(resolvedLine.Refusal)
            : Resolution<ResolvedTransferLine>.Resolved(
                new ResolvedTransferLine(resolvedLine.Value, to.Value, toBin.Value));
    }

    private static SapInventoryTransferLineDto BuildTransferLine(
        ResolvedLine source, string toWarehouse, int? toBinAbsEntry, int lineNum, bool hana)
    {
        WorkOrderReservationOwner? owner = source.WorkOrder;
        var line = new SapInventoryTransferLineDto
        {
            LineNum = lineNum,
            ItemCode = source.ItemCode,
            ItemDescription = source.ItemDescription,
            Quantity = source.Quantity,
            FromWarehouseCode = source.WarehouseCode,
            WarehouseCode = toWarehouse,
            ProjectCode = source.ProjectCode,
            DistributionRule = source.CostCenter,
            FreeText = source.Notes,
            U_beas_ver = source.Version,
        };
        // The work-order link is written even when there is no owner; every id is then null.
        SapWorkOrderLink.Apply(line, owner?.WorkOrderId, owner?.PositionId, owner?.BomLineId, hana);

        // The batch quantity equals the whole line quantity: one line carries exactly one batch.
        if (source.BatchNumber is not null)
            line.BatchNumbers.Add(new SapDocumentBatchNumberDto
            {
                BatchNumber = source.BatchNumber,
                Quantity = source.Quantity,
            });
        // A serial line carries one serial record holding the line quantity.
        if (source.SerialManaged)
            line.SerialNumbers.Add(new SapDocumentSerialNumberDto
            {
                SystemSerialNumber = source.SysNumber,
                Quantity = source.Quantity,
            });

        // Both bins ride on the same line record: the LineNum is how B1 recognises the two
        // allocations as the two ends of one transfer, and what distinguishes a serial or batch
        // transfer (whose allocations carry their own lot record) from one that does not.
        int batchLineValue = HasBatchOrSerial(source) ? 0 : unchecked((int)0xFFFFFFFF);
        // Each allocation is added only for a bin-managed side, so a line can have zero, one or
        // two allocations.
        if (source.BinAbsEntry is { } fromBinEntry)
            line.StockTransferLinesBinAllocations.Add(
                TransferBinAllocation(fromBinEntry, "batFromWarehouse", source.Quantity, lineNum, batchLineValue));
        if (toBinAbsEntry is { } toBinEntry)
            line.StockTransferLinesBinAllocations.Add(
                TransferBinAllocation(toBinEntry, "batToWarehouse", source.Quantity, lineNum, batchLineValue));
        return line;
    }

    private static SapTransferBinAllocationDto TransferBinAllocation(
        int binAbsEntry, string action, decimal quantity, int lineNum, int batchLine) => new()
    {
        BinAbsEntry = binAbsEntry,
        BinActionType = action,
        Quantity = quantity,
        BaseLineNumber = lineNum,
        SerialAndBatchNumbersBaseLine = batchLine,
    };

    /// <summary>The bin movements of a transfer: on both sides of every line whose warehouse
    /// manages bins — the destination carrying the source's lot through.</summary>
    private static List<BeasBinMovement> TransferBinMovements(IReadOnlyList<ResolvedTransferLine> lines)
    {
        var movements = new List<BeasBinMovement>();
        // The index i is the line's position in the list, the same as the LineNum given to
        // BuildTransferLine, which keeps movements tied to their document lines.
        for (int i = 0; i < lines.Count; i++)
        {
            ResolvedTransferLine line = lines[i];
            if (line.Source.BeasBins)
                movements.Add(new BeasBinMovement(
                    i, line.Source, line.Source.WarehouseCode, line.Source.BinCode, TakesOut: true));
            // The destination movement carries the source line, so the lot booked in is the lot
            // booked out.
            if (line.ToWarehouse.BeasBins)
                movements.Add(new BeasBinMovement(
                    i, line.Source, line.ToWarehouse.Code, line.ToBin.Code, TakesOut: false));
        }
        return movements;
    }

    /// <summary>The user-field definitions of a posting document; an unknown document has
    /// none.</summary>
    public async Task<List<InventoryTransactionUserFieldDto>> GetUserFieldsAsync(
        string document, CancellationToken ct = default)
    {
        // A null document is looked up as "", so an unknown or null name gives an empty list
        // instead of an exception.
        if (!UserFieldTables.TryGetValue(document ?? "", out string? table))
            return new List<InventoryTransactionUserFieldDto>();
        return await ReadUserFieldsAsync(table, ct);
    }

    /// <summary>Reads the table's field definitions with their valid values; when no definition
    /// remains, the valid values are not read.</summary>
    private async Task<List<InventoryTransactionUserFieldDto>> ReadUserFieldsAsync(string table, CancellationToken ct)
    {
        // Fields whose alias starts with "beas" are the add-on's own and never a posting input;
        // time fields (type D edited as T) are left out as well.
        List<UserFieldDefinitionDB> fields = await beasContext.UserFieldDefinitions
            .AsNoTracking()
            .Where(f => f.TableId == table)
            .OrderBy(f => f.FieldId)
            .ToListAsync(ct);
        // Filtering runs in memory after the query, so the alias and type checks use .NET string
        // rules.
        fields = fields
            .Where(f => !f.AliasId.StartsWith("beas", StringComparison.OrdinalIgnoreCase))
            .Where(f => !((f.TypeId ?? "").Trim() == "D" && (f.EditType ?? "").Trim() == "T"))
            .ToList();
        // The valid-value query is skipped when no definition survives the filter.
        if (fields.Count == 0)
            return new List<InventoryTransactionUserFieldDto>();

        List<UserFieldValidValueDB> values = await beasContext.UserFieldValidValues
            .AsNoTracking()
            .Where(v => v.TableId == table)
            .OrderBy(v => v.IndexId)
            .ToListAsync(ct);

        return fields.Select(f => new InventoryTransactionUserFieldDto
        {
            Name = "U_" + f.AliasId.Trim(),
            Label = string.IsNullOrWhiteSpace(f.Description) ? f.AliasId.Trim() : f.Description.Trim(),
            Type = (f.TypeId ?? "A").Trim().ToUpperInvariant() is { Length: 1 } t ? t : "A",
            MaxLength = (f.TypeId ?? "A").Trim() == "A" ? f.EditSize : null,
            Required = IsYes(f.Mandatory),
            DefaultValue = string.IsNullOrWhiteSpace(f.DefaultValue) ? null : f.DefaultValue.Trim(),
            ValidValues = values
                .Where(v => v.FieldId == f.FieldId)
                .Select(v => new InventoryTransactionUserFieldValueDto
                {
                    Value = v.Value.Trim(),
                    Description = v.Description?.Trim(),
                })
                .ToList(),
        }).ToList();
    }

    /// <summary>Checks the typed user-field values against the table's definitions. Unknown names,
    /// values outside a non-empty valid-value list and type mismatches refuse, as does a missing
    /// mandatory value without a default.</summary>
    private async Task<(InventoryTransactionResultDto?, Dictionary<string, object>?)> ResolveUserFieldsAsync(
        string table, IReadOnlyDictionary<string, string>? typed, CancellationToken ct)
    {
        // Null typed values mean no user-field handling at all, which is not the same as an empty
        // set.
        if (typed is null)
            return (null, null);
        // With nothing typed, the definitions are read only when a mandatory field without a
        // default could still object.
        if (typed.Count == 0)
            if (!await beasContext.UserFieldDefinitions.AsNoTracking().AnyAsync(
                    f => f.TableId == table && f.Mandatory == "Y"
                         && (f.DefaultValue == null || f.DefaultValue == ""),
                    ct))
                return (null, null);
        return ResolveUserFields(await ReadUserFieldsAsync(table, ct), typed);
    }

    internal static (InventoryTransactionResultDto? Refused, Dictionary<string, object>? Values) ResolveUserFields(
        IReadOnlyList<InventoryTransactionUserFieldDto> fields, IReadOnlyDictionary<string, string>? typed)
    {
        var values = new Dictionary<string, object>(StringComparer.Ordinal);
        // Names match without regard to case, and ToDictionary throws if two definitions share a
        // name in that sense.
        var byName = fields.ToDictionary(f => f.Name, StringComparer.OrdinalIgnoreCase);
        foreach ((string name, string? rawValue) in typed ?? new Dictionary<string, string>())
        {
            if (!byName.TryGetValue(name, out InventoryTransactionUserFieldDto? field))
                return (Refuse("INVENTORY_TRANSACTIONS.REFUSED_USER_FIELD_INVALID", name), null);
            string text = (rawValue ?? "").Trim();
            // A blank value is dropped as if it had not been typed, so for a mandatory field it
            // counts as missing.
            if (text.Length == 0)
                continue;
            object? typedValue = ConvertUserField(field, text);
            if (typedValue is null)
                return (Refuse("INVENTORY_TRANSACTIONS.REFUSED_USER_FIELD_INVALID", field.Label), null);
            // Values are keyed by the defined name, not the typed one, e.g. "u_color" is stored as
            // "U_Color".
            values[field.Name] = typedValue;
        }

        // Only the first missing mandatory field is reported.
        InventoryTransactionUserFieldDto? missing = fields.FirstOrDefault(
            f => f.Required && f.DefaultValue is null && !values.ContainsKey(f.Name));
        return missing is null
            ? (null, values.Count > 0 ? values : null)
            : (Refuse("INVENTORY_TRANSACTIONS.REFUSED_USER_FIELD_REQUIRED", missing.Label), null);
    }

    private static object? ConvertUserField(InventoryTransactionUserFieldDto field, string text)
    {
        // A valid-value list is exhaustive; a free field of the same type is judged by its own type.
        if (field.ValidValues.Count > 0 && !field.ValidValues.Any(
                v => string.Equals(v.Value, text, StringComparison.Ordinal)))
            return null;

        switch (field.Type)
        {
            case "N":
                // Integer fields take a whole number in long range; "1.5" or an overflowing value
                // refuses.
                return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number)
                    ? number : null;
            case "B":
                // Amount fields use invariant format, so "1,234.50" is read as 1234.50 and
                // "1234,5" refuses.
                return HasValidGrouping(text)
                       && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount)
                    ? amount : null;
            case "D":
                // Only the date part counts, normalised to yyyy-MM-dd.
                return text.Length >= 10 && DateTime.TryParseExact(
                        text[..10], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d)
                    ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
            case "A": // the configured length counts characters.
                // A limit of zero or none means no length check.
                return field.MaxLength is { } limit && limit > 0 && text.Length > limit ? null : text;
            default:
                // Other types pass their trimmed text through unchecked.
                return text;
        }
    }

    private static bool HasValidGrouping(string text)
    {
        int dot = text.IndexOf('.');
        string[] groups = (dot >= 0 ? text[..dot] : text).Split(',');
        return groups.Skip(1).All(g => g.Length == 3);
    }

    /// <summary>Moves a work order's allocated material to a target warehouse and bin as one stock
    /// transfer. A line already at the target location is refused; the header remark becomes the
    /// document's comments.</summary>
    public async Task<InventoryTransactionResultDto> CreateWorkOrderAllocationTransferAsync(
        WorkOrderAllocationTransferRequestDto request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var header = new DocumentHeader(request.DocumentDate, null, request.Comments, null);
        // Header checks come before any database work, and an empty line list can be refused here.
        InventoryTransactionResultDto? refused = RefuseHeader(header, request.Lines.Count);
        if (refused is not null)
            return refused;

        TargetResolution target = await ResolveTargetAsync(request.TargetWarehouseCode, request.TargetBinCode, ct);
        if (target.Refusal is not null)
            return target.Refusal;

        (InventoryTransactionResultDto? lineRefusal, List<IssueLine>? issueLines) =
            await ToAllocationLinesAsync(request, ct);
        if (lineRefusal is not null)
            return lineRefusal;

        DateTime documentDate = DocumentDateOf(header);
        // Allocation is resolved against the document date, so the same request can resolve
        // differently on another date.
        Resolution<List<ResolvedLine>> allocation = await ResolveDocumentAsync(issueLines!, documentDate, ct);
        if (allocation.Refusal is not null)
            return allocation.Refusal;
        List<ResolvedLine> resolved = allocation.Value;

        // A line refuses when both its warehouse and its bin equal the target; without bins,
        // matching warehouses alone refuse.
        int sameLocation = resolved.FindIndex(l =>
            l.WarehouseCode == target.WarehouseCode && l.BinCode == target.BinCode);
        if (sameLocation >= 0)
        {
            var refusal = Refuse("WO_ALLOCATION.REFUSED_SAME_LOCATION", target.WarehouseCode);
            // The reported line number is 1-based.
            refusal.LineNumber = sameLocation + 1;
            return refusal;
        }

        var document = new SapInventoryTransferDto
        {
            FromWarehouse = resolved[0].WarehouseCode,
            ToWarehouse = target.WarehouseCode,
            DocDate = documentDate.ToString("yyyy-MM-dd"),
            Comments = EmptyToNull(header.EntryReason),
            StockTransferLines = resolved
                .Select((line, index) => BuildTransferLine(line, target.WarehouseCode, target.BinAbsEntry, index, IsHana))
                .ToList(),
        };
        StampOrigin(document, "F", AllocationScreen);
        (int documentEntry, int? documentNumber, InventoryTransactionResultDto? sapRefusal) =
            await TryPostToSapAsync(StockTransferEntity, document, StockTransferDocument,
                resolved.Select(line => line.ItemCode).ToList());
        if (sapRefusal is not null)
            return sapRefusal;

        logger.LogInformation(
            "Allocation of work order {WorkOrderId}: {LineCount} line(s), {Quantity} in total, moved to {Warehouse}/{Bin} as stock transfer {DocumentEntry}",
            request.WorkOrderId,
            resolved.Count,
            resolved.Sum(l => l.Quantity),
            target.WarehouseCode,
            target.BinCode,
            documentEntry);

        // Bin bookings run only after a successful post; their errors go into the result and do
        // not undo the transfer.
        List<InventoryTransactionBinBookingErrorDto> bookingErrors = await BookBeasBinsAsync(
            StockTransferObjectType, StockTransferDocument, documentEntry,
            AllocationBinMovements(resolved, target));
        InventoryTransactionResultDto result = PostedResult(documentEntry, documentNumber, resolved, bookingErrors);
        result.WarehouseCode = target.WarehouseCode;
        return result;
    }
}
