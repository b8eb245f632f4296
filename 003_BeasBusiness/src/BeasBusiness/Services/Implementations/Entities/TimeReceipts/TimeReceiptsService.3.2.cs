/*
 * Builds the default values for a time receipt from a work order operation, addressed by its
 * three-part key or by a barcode, or from a resource id alone. One no-tracking query over
 * WorkOrderRoutings projects fields from the operation, its position, the position's header and
 * its resource, and the first matching row is mapped into a TimeReceiptDefaultsDto. Resource
 * fields come from that joined row unless the caller names a different resource, in which case
 * ApplyResourceDefaultsAsync fills them. Quantity and tool/parallel defaults are then added by
 * further helpers. Bad input raises RenrizaOperationException with 400, and an operation that is
 * not found raises it with 404.
 */
using System.Globalization;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts;

public partial class TimeReceiptsService : ITimeReceiptsRepository
{
    /// <summary>
    /// If both a full key and a barcode are passed, the barcode decides the lookup, because the
    /// query choice below tests only byBarcode.
    /// </summary>
    public async Task<TimeReceiptDefaultsDto> GetDefaultsAsync(int? docEntry, int? lineNumber, int? lineNumber2, string? barcode, string? resourceId, CancellationToken ct = default)
    {
        // Two ways to address an operation: the hard key (DocEntry/LineNumber/LineNumber2)
        // or its barcode, which is the number a barcode scanner would hand in.
        bool byKey = docEntry is not null && lineNumber is not null && lineNumber2 is not null;
        bool byBarcode = !string.IsNullOrWhiteSpace(barcode);

        if (!byKey && !byBarcode)
        {
            if (string.IsNullOrWhiteSpace(resourceId))
                throw new RenrizaOperationException(
                    "Defaults need an operation (DocEntry, LineNumber, LineNumber2), a barcode, or a resource id.",
                    400);

            // A resource lookup is a legitimate request: a user lands with just a resource id and picks a work order. No operation fields apply, so the
            // response carries the resource-driven defaults only, and every per-document field stays null until the user fills it in.
            var resourceOnly = new TimeReceiptDefaultsDto();
            // The check just above guarantees resourceId is non-blank here, so the null-forgiving
            // operator holds.
            await ApplyResourceDefaultsAsync(resourceOnly, resourceId!, ct);
            return resourceOnly;
        }

        int? barcodeNumber = null;
        if (byBarcode)
        {
            // Parsing uses the invariant culture and allows surrounding white space and a sign, so
            // " 0042 " becomes 42, while "12a" or a value beyond the int range ends in a 400.
            if (!int.TryParse(barcode, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed))
                throw new RenrizaOperationException($"'{barcode}' is not a valid barcode.", 400);
            barcodeNumber = parsed;
        }

        IQueryable<WorkOrderRoutingDB> operations = !byBarcode
            ? beasContext.WorkOrderRoutings.AsNoTracking().Where(op =>
                op.DocEntry == docEntry!.Value
                && op.LineNumber == lineNumber!.Value
                && op.PosId == lineNumber2!.Value)
            : beasContext.WorkOrderRoutings.AsNoTracking().Where(op => op.Number == barcodeNumber);

        // The projection runs in the database, and each navigation is null-checked so a missing
        // position, header or resource gives null fields rather than dropping the row; the bool?
        // casts keep an absent join apart from a real false.
        var op = await operations.Select(op => new
        {
            op.DocEntry,
            op.LineNumber,
            op.PosId,
            op.Number,
            Activity = op.Description,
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
            OrderName = op.Position != null && op.Position.Header != null ? op.Position.Header.SalesOrder : null,
            CustomerName = op.Position != null && op.Position.Header != null ? op.Position.Header.CustomerName : null,
            OrderLocked = op.Position != null && op.Position.Header != null ? (bool?)op.Position.Header.Locked : null,
            Overhead = op.Position != null && op.Position.Header != null ? op.Position.Header.Overhead : null,
            ResourceName = op.Resource != null ? op.Resource.Description : null,
            ResourceOutsourcing = op.Resource != null ? op.Resource.Outsourcing : null,
            ResourceCostExtended = op.Resource != null ? op.Resource.CostExtended : null,
            ResourceCostCenterId = op.Resource != null ? op.Resource.CostCenterId : null
        }).FirstOrDefaultAsync(ct);

        // The 404 message echoes whichever address was used, barcode or the three key parts.
        if (op is null)
            throw new RenrizaOperationException(byBarcode
                ? $"No work order operation carries the barcode {barcode}."
                : $"Work order operation {docEntry}/{lineNumber}/{lineNumber2} does not exist.", 404);

        // ItemName appends AdditionalText after the trimmed item name, e.g. "Bolt  " and "M8" give
        // "Bolt M8". A caller-supplied resourceId overrides the operation's own. Flags for a
        // missing position or header default to false, booking is locked when StartTimeRequest is
        // 0, and only an Overhead of exactly 1 marks an overhead order.
        var defaults = new TimeReceiptDefaultsDto
        {
            DocEntry = op.DocEntry,
            LineNumber = op.LineNumber,
            LineNumber2 = op.PosId,
            Barcode = op.Number,
            Activity = op.Activity,
            ItemCode = op.ItemCode,
            ItemName = string.IsNullOrWhiteSpace(op.AdditionalText) ? op.ItemName : $"{op.ItemName?.TrimEnd()} {op.AdditionalText}",
            OrderName = op.OrderName,
            CustomerName = op.CustomerName,
            ResourceId = (resourceId ?? op.ResourceId)?.Trim(),
            DefaultCostElementId = op.DefaultCostElementId?.Trim(),
            RUoM = op.ConfirmInUnits,
            RUoMFactor = op.ConfirmFactor,
            OperationClosed = op.OperationClosed,
            PositionClosed = op.PositionClosed ?? false,
            OrderLocked = op.OrderLocked ?? false,
            TimeBookingLocked = op.StartTimeRequest == 0,
            OverheadOrder = op.Overhead == 1
        };

        // The comparison trims and ignores case, so " r01" and "R01" count as the operation's own
        // resource.
        if (!string.IsNullOrWhiteSpace(resourceId) && !string.Equals(resourceId.Trim(), op.ResourceId?.Trim(), StringComparison.OrdinalIgnoreCase))
        {
            // The caller asked for a different resource than the operation's own, so its defaults are looked up separately.
            await ApplyResourceDefaultsAsync(defaults, resourceId, ct);
        }
        else
        {
            // The operation's own resource: its fields come straight from the joined row.
            defaults.ResourceName = op.ResourceName?.Trim();
            // Only a CostExtended value of 1 turns the flag on; the outsourcing value is read
            // through IsYes.
            defaults.ExternalWork = IsYes(op.ResourceOutsourcing);
            defaults.CostExtended = op.ResourceCostExtended == 1;
            defaults.DefaultCostCenter = op.ResourceCostCenterId?.Trim();
        }

        // Planned quantity is null when the operation has no position, and it is passed on to the
        // helper as is.
        await ApplyQuantityDefaultsAsync(defaults, op.QuantityPlanned, ct);

        // The tool flags apply to both paths above, so the substitute resource path gets them too.
        await ApplyToolAndParallelDefaultsAsync(defaults, ct);

        return defaults;
    }
}
