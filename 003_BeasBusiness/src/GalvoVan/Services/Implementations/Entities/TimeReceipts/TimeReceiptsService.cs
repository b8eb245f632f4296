/*
 * Builds the default values for a time receipt from one work order operation. The operation is
 * picked either by its DocEntry/LineNumber/LineNumber2 key or by a numeric barcode, and a barcode
 * wins when both are given. A single no-tracking query reads the operation together with its
 * position, order header and resource. The result is flattened into a TimeReceiptDefaultsDto,
 * which is then handed on to the quantity and tools/parallel-position steps. When no operation can
 * be resolved, only a resource id is honoured, giving a DTO with resource details alone.
 */
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts
{
    public partial class TimeReceiptsService : ITimeReceiptsRepository
    {
        public async Task<TimeReceiptDefaultsDto> GetDefaultsAsync(int? docEntry, int? lineNumber,
            int? lineNumber2, string? barcode, string? resourceId, CancellationToken ct = default)
        {
            // The resource-only path is taken unless the key is complete or a barcode is present,
            // so a partial key counts as no key. For example, docEntry 5 with a null lineNumber,
            // no barcode and resourceId "R1" lands here.
            if (!(docEntry.HasValue && lineNumber.HasValue && lineNumber2.HasValue)
                && string.IsNullOrWhiteSpace(barcode))
            {
                // Nothing to resolve an operation from.
                if (string.IsNullOrWhiteSpace(resourceId))
                    throw new RenrizaOperationException(
                        "Defaults need an operation (DocEntry, LineNumber, LineNumber2), a barcode, or a resource id.", 400);

                // Operation fields stay at their defaults; only the resource enrichment fills this
                // DTO.
                TimeReceiptDefaultsDto plain = new TimeReceiptDefaultsDto();
                await EnrichWithResourceDetailsAsync(resourceId, plain, ct);
                return plain;
            }

            // barcodeNumber stays null unless a non-blank barcode parses.
            int? barcodeNumber = null;
            int parsedBarcode = 0;
            // NumberStyles.Integer accepts surrounding whitespace and a leading sign, so " 42 "
            // parses to 42. "12a" or a value beyond the int range fails and is refused with a 400
            // before any query runs.
            if (!string.IsNullOrWhiteSpace(barcode)
                && !int.TryParse(barcode, NumberStyles.Integer,
                   CultureInfo.InvariantCulture, out parsedBarcode))
                throw new RenrizaOperationException($"'{barcode}' is not a valid barcode.", 400);
            else if (!string.IsNullOrWhiteSpace(barcode))
                barcodeNumber = parsedBarcode;

            // The rows are only read and projected, so change tracking is switched off.
            IQueryable<WorkOrderRoutingDB> query = beasContext.WorkOrderRoutings.AsNoTracking();
            // A non-blank barcode takes precedence here even when a full key was also supplied.
            if (!string.IsNullOrWhiteSpace(barcode))
                query = query.Where(op => op.Number == barcodeNumber);
            else
                query = query.Where(op => op.DocEntry == docEntry!.Value
                    && op.LineNumber == lineNumber!.Value
                    && op.PosId == lineNumber2!.Value);

            // A barcode is the operation's unique printed number, so this is normally a
            // single row here. Every column, the order's context chain and the resource
            // row ride the one lookup - no per-table round trip afterwards.
            var rows = await query
                .OrderBy(op => op.DocEntry).ThenBy(op => op.LineNumber).ThenBy(op => op.PosId)
                .Select(op => new
                {
                    op.DocEntry,
                    op.LineNumber,
                    op.PosId,
                    op.Number,
                    Activity = op.Description,
                    OperationText = op.PositionText,
                    op.ResourceId,
                    OperationClosed = op.Closed,
                    DefaultCostElementId = op.TimeTypeId,
                    op.ConfirmFactor,
                    op.ConfirmInUnits,
                    ItemCode = op.Position != null ? op.Position.ItemCode : null,
                    ItemName = op.Position != null ? op.Position.ItemName : null,
                    AdditionalText = op.Position != null ? op.Position.AdditionalText : null,
                    PositionClosed = op.Position != null ? (bool?)op.Position.Closed : null,
                    StartTimeRequest = op.Position != null ? op.Position.StartTimeRequest : null,
                    QuantityPlanned = op.Position != null ? op.Position.QuantityPlanned : null,
                    DrawingNumber = op.Position != null ? op.Position.DrawingNumber : null,
                    PositionUnit = op.Position != null ? op.Position.UnitOfMeasureCode : null,
                    OrderName = op.Position != null && op.Position.Header != null ? op.Position.Header.SalesOrder : null,
                    CustomerName = op.Position != null && op.Position.Header != null ? op.Position.Header.CustomerName : null,
                    OrderLocked = op.Position != null && op.Position.Header != null ? (bool?)op.Position.Header.Locked : null,
                    ProductionType = op.Position != null && op.Position.Header != null ? op.Position.Header.Type : null,
                    Overhead = op.Position != null && op.Position.Header != null ? op.Position.Header.Overhead : null,
                    ResourceName = op.Resource != null ? op.Resource.Description : null,
                    ResourceOutsourcing = op.Resource != null ? op.Resource.Outsourcing : null,
                    ResourceCostExtended = op.Resource != null ? op.Resource.CostExtended : null,
                    ResourceCostCenterId = op.Resource != null ? op.Resource.CostCenterId : null,
                    ResourceIsGroup = op.Resource != null ? op.Resource.IsGroupResource : null
                })
                .Take(2) // enough to spot an ambiguous barcode
                .ToListAsync(ct);

            // The 404 message names whichever identifier was actually used for the lookup.
            if (rows.Count == 0)
                throw new RenrizaOperationException(
                    string.IsNullOrWhiteSpace(barcode)
                        ? $"Work order operation {docEntry}/{lineNumber}/{lineNumber2} does not exist."
                        : $"No work order operation carries the barcode {barcode}.", 404);
            // Take(2) caps the result, so a second row is enough to refuse the request rather than
            // pick one at random.
            if (rows.Count > 1)
                throw TimeReceiptRefusals.BarcodeAmbiguous(barcode!);

            var row = rows[0];
            // ItemName joins the trimmed name and the additional text with one space, so "Bolt  "
            // and "M8" give "Bolt M8". RUoMFactor falls back to 1 when the factor is null or 0,
            // while 2.5 is kept. A null PositionClosed or OrderLocked reads as false.
            // TimeBookingLocked is set only when StartTimeRequest equals 0, so a null value leaves
            // booking unlocked. A caller-supplied resourceId overrides the operation's own
            // resource.
            TimeReceiptDefaultsDto dto = new TimeReceiptDefaultsDto
            {
                DocEntry = row.DocEntry,
                LineNumber = row.LineNumber,
                LineNumber2 = row.PosId,
                Barcode = row.Number,
                Activity = row.Activity,
                OperationText = row.OperationText?.Trim(),
                DrawingNumber = row.DrawingNumber?.Trim(),
                ItemCode = row.ItemCode,
                ItemName = string.IsNullOrWhiteSpace(row.AdditionalText)
                    ? row.ItemName : row.ItemName?.TrimEnd() + " " + row.AdditionalText,
                OrderName = row.OrderName,
                ProductionType = row.ProductionType?.Trim(),
                CustomerName = row.CustomerName,
                ResourceId = (resourceId ?? row.ResourceId)?.Trim(),
                DefaultCostElementId = row.DefaultCostElementId?.Trim(),
                RUoM = string.IsNullOrWhiteSpace(row.ConfirmInUnits) ? row.PositionUnit?.Trim() : row.ConfirmInUnits,
                RUoMFactor = row.ConfirmFactor is null or 0 ? 1m : row.ConfirmFactor,
                OperationClosed = row.OperationClosed,
                PositionClosed = row.PositionClosed == true,
                OrderLocked = row.OrderLocked == true,
                TimeBookingLocked = row.StartTimeRequest == 0,
                OverheadOrder = row.Overhead == 1
            };

            // The comparison is trimmed and ignores case, so " r1" matches "R1 " and the joined
            // resource columns are reused. Any other resource needs its own lookup, because the
            // joined row describes the operation's resource.
            if (string.IsNullOrWhiteSpace(resourceId)
                || string.Equals(resourceId.Trim(), row.ResourceId?.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                // Same resource as the operation was loaded with - use the row already in hand.
                dto.ResourceName = row.ResourceName?.Trim();
                dto.ExternalWork = IsYes(row.ResourceOutsourcing);
                // Only the value 1 counts as extended costing; null or any other value gives
                // false.
                dto.CostExtended = row.ResourceCostExtended == 1;
                dto.DefaultCostCenter = row.ResourceCostCenterId?.Trim();
                dto.GroupResource = IsYes(row.ResourceIsGroup);
            }
            else
                await EnrichWithResourceDetailsAsync(resourceId, dto, ct);

            // The position's planned quantity comes from the single query; the DTO now carries the
            // resolved operation key and resource.
            await SetPlannedAndOpenQuantityAsync(dto, row.QuantityPlanned, ct);
            // This runs after the quantities are set, and both steps are awaited in turn on the
            // same DTO.
            await LoadToolsAndParallelPositionsAsync(dto, ct);

            return dto;
        }
    }
}
