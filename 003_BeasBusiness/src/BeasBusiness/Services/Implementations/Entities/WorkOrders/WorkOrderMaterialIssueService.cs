/*
 * Validates and issues a quantity of one work-order BOM component as an SAP goods-issue document,
 * then reports how much of that component is booked and still open. IssueAsync reads the BOM row,
 * the order's closed and locked flags, the position's closed flag and the item's stock flags from
 * the local context, in that order. Business refusals come back as a result built by Refuse, while
 * missing rows throw. Every refusal runs before the Service Layer post, so a refused request never
 * creates a document. After posting, the booked quantity is re-read and RequiredQuantityAsync
 * recomputes demand to derive the open quantity.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.PostingPeriod;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
  /// <summary>Issues component stock against a work-order BOM row by posting the goods-issue
  /// document to SAP.</summary>
  /// <remarks>
  /// The document is posted to the Service Layer (<c>InventoryGenExits</c>); nothing is written
  /// to the local database here. This service checks only closed or blocked orders, closed
  /// positions, a positive quantity, stock items that are neither batch- nor serial-managed,
  /// an open posting period and a warehouse to issue from.
  /// </remarks>
  public class WorkOrderMaterialIssueService : IWorkOrderMaterialIssueRepository
  {
    /// <summary>
    /// The context is used only for no-tracking reads, and the Service Layer client is used only
    /// for the single post in IssueAsync.
    /// </summary>
    private readonly BeasDbContext beasContext;
    private readonly ISapServiceLayerClient sapClient;
    private readonly ILogger<WorkOrderMaterialIssueService> logger;

    public WorkOrderMaterialIssueService(BeasDbContext beasContext,
                                         ISapServiceLayerClient sapClient,
                                         ILogger<WorkOrderMaterialIssueService> logger)
    {
      this.beasContext = beasContext;
      this.sapClient = sapClient;
      this.logger = logger;
    }

    /// <inheritdoc />
    public async Task<WorkOrderMaterialIssueResultDto> IssueAsync(int docEntry, int lineNumber, int bomLineId, WorkOrderMaterialIssueRequestDto request, CancellationToken ct = default)
    {
      ArgumentNullException.ThrowIfNull(request);

      // The requested warehouse is preferred; the BOM row's warehouse and the item's default
      // are the fallbacks.
      WorkOrderMaterialDB? row = await beasContext.WorkOrderMaterials
        .AsNoTracking()
        .FirstOrDefaultAsync(m => m.DocEntry == docEntry && m.LineNumber == lineNumber && m.BomLineId == bomLineId, ct);

      // A missing BOM row throws rather than returning a refusal, so callers see it as an error
      // and not as a rule violation.
      if (row is null) throw new EntityNotFoundException("WORK_ORDER_BOM_LINE", docEntry, lineNumber, bomLineId);

      // A null item code becomes empty, and trailing padding is cut so that the item lookup and
      // the posted line use the same code.
      string itemCode = (row.ItemCode ?? "").TrimEnd();

      // The order is fetched once for both flags.
      var order = await beasContext.WorkOrders
        .AsNoTracking()
        .Where(w => w.DocEntry == docEntry)
        .Select(w => new { w.Closed, w.Locked })
        .FirstOrDefaultAsync(ct);

      if (order is null) throw new EntityNotFoundException("WORK_ORDER", docEntry);
      // Closed is tested before locked, so an order that is both closed and locked reports the
      // closed reason.
      if (order.Closed) return Refuse("WORK_ORDERS.ISSUE_REFUSED_ORDER_CLOSED", $"work order {docEntry}");

      if (order.Locked) return Refuse("WORK_ORDERS.ISSUE_REFUSED_ORDER_BLOCKED", $"work order {docEntry}");

      // Closed positions keep their material, but nothing is issued against them.
      bool positionClosed = await beasContext.WorkOrdersPositions
        .AsNoTracking()
        .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
        .Select(p => p.Closed)
        .FirstOrDefaultAsync(ct);

      // If no position row exists, FirstOrDefaultAsync yields false, so this check passes.
      if (positionClosed) return Refuse("WORK_ORDERS.ISSUE_REFUSED_POSITION_CLOSED", $"position {lineNumber}");

      // Zero and negative quantities are refused; the format prints up to six decimals without
      // trailing zeros, so 2.50 shows as "2.5".
      if (request.Quantity <= decimal.Zero) return Refuse("WORK_ORDERS.ISSUE_REFUSED_QUANTITY", $"{request.Quantity:0.######}");

      var item = await beasContext.Items
        .AsNoTracking()
        .Where(i => i.ItemCode == itemCode)
        .Select(i => new { i.InventoryItem, i.ManageBatchNumbers, i.ManageSerialNumbers, i.DefaultWarehouse })
        .FirstOrDefaultAsync(ct);

      // The item is looked up by the trimmed code; a code with no matching item throws.
      if (item is null) throw new EntityNotFoundException("ITEM", itemCode);

      // A non-stock component has nothing to issue, so it is refused up front.
      if (!string.Equals(item.InventoryItem?.Trim(), "Y", StringComparison.OrdinalIgnoreCase)) return Refuse("WORK_ORDERS.ISSUE_REFUSED_NOT_STOCK_ITEM", itemCode);

      // Batch- and serial-managed items need allocation lines that the request does not carry.
      if (string.Equals(item.ManageBatchNumbers?.Trim(), "Y", StringComparison.OrdinalIgnoreCase)) return Refuse("WORK_ORDERS.ISSUE_REFUSED_BATCH_MANAGED", itemCode);
      // Only a trimmed, case-insensitive "Y" counts as managed; a null or any other value lets the
      // issue proceed.
      if (string.Equals(item.ManageSerialNumbers?.Trim(), "Y", StringComparison.OrdinalIgnoreCase)) return Refuse("WORK_ORDERS.ISSUE_REFUSED_SERIAL_MANAGED", itemCode);

      // The time part is dropped, and a missing date falls back to the server's local current day.
      DateTime documentDate = (request.DocumentDate ?? DateTime.Today).Date;

      // The check uses the same date that is sent as DocDate.
      if (!await IsPostingPeriodOpenAsync(documentDate, ct)) return Refuse("WORK_ORDERS.ISSUE_REFUSED_PERIOD_CLOSED", documentDate.ToString("yyyy-MM-dd"));

      // Candidates are trimmed and the first non-blank one wins; for example, request "  ", row
      // "W01 " and item "W02" give "W01".
      string warehouse = FirstNonEmpty(request.WarehouseCode, row.WarehouseCode, item.DefaultWarehouse);

      // An empty result means that none of the three sources named a warehouse.
      if (warehouse.Length == 0) return Refuse("WORK_ORDERS.ISSUE_REFUSED_NO_WAREHOUSE", itemCode);

      // The document carries exactly one line, and its U_belnrid, U_belposid and U_posid fields
      // hold the order, position and BOM-row keys.
      var command = new SapWorkOrderIssueDto
      {
        DocDate = documentDate.ToString("yyyy-MM-dd"),
        Comments = request.EntryReason,
        DocumentLines = new()
        {
          new SapWorkOrderIssueLineDto
          {
            ItemCode = itemCode,
            Quantity = request.Quantity,
            WarehouseCode = warehouse,
            ProjectCode = EmptyToNull(request.ProjectCode),
            CostingCode = EmptyToNull(request.CostCenter),
            U_belnrid = docEntry,
            U_belposid = lineNumber,
            U_posid = bomLineId
          }
        }
      };

      // Failures raised by the client propagate unchanged, and the returned JSON document is
      // disposed when the method ends.
      using var document = await sapClient.PostAndReadAsync("InventoryGenExits", command);

      // A response without an integer DocEntry throws here, after the document has already been
      // posted.
      int entry = ReadDocEntry(document);

      logger.LogInformation("Issued {Quantity} of {ItemCode} from {Warehouse} for work order {DocEntry}/{LineNumber}/{BomLineId} as goods issue {DocumentEntry}",
                            request.Quantity, itemCode, warehouse, docEntry, lineNumber, bomLineId, entry);

      // The booked quantity is read from the local table after posting, with null treated as zero.
      decimal booked = await beasContext.WorkOrderMaterials
        .AsNoTracking()
        .Where(m => m.DocEntry == docEntry && m.LineNumber == lineNumber && m.BomLineId == bomLineId)
        .Select(m => m.BookedQuantity ?? decimal.Zero)
        .FirstOrDefaultAsync(ct);

      decimal required = await RequiredQuantityAsync(docEntry, lineNumber, bomLineId, ct);

      // The open quantity is clamped at zero; for example, required 10 and booked 12 give 0 rather
      // than -2.
      return new WorkOrderMaterialIssueResultDto
      {
        Issued = true,
        DocumentEntry = entry,
        Quantity = request.Quantity,
        WarehouseCode = warehouse,
        BookedQuantity = booked,
        OpenQuantity = Math.Max(decimal.Zero, required - booked)
      };
    }

    /// <summary>
    /// A period counts as open when its status is anything but "Y" and the date falls inside its
    /// posting, due and tax ranges; one such period is enough.
    /// </summary>
    private async Task<bool> IsPostingPeriodOpenAsync(DateTime date, CancellationToken ct)
    {
      return await beasContext.PostingPeriods
        .AsNoTracking()
        .AnyAsync(p => p.PeriodStatus != "Y" && p.PostingDateFrom <= date && p.PostingDateTo >= date && p.DueDateFrom <= date && p.DueDateTo >= date && p.TaxDateFrom <= date && p.TaxDateTo >= date, ct);
    }

    /// <summary>Quantity the position calls for, recomputed from its BOM line.</summary>
    private async Task<decimal> RequiredQuantityAsync(int docEntry, int lineNumber, int bomLineId, CancellationToken ct)
    {
      // The BOM row is read again here because this method is self-contained and takes only keys.
      var component = await beasContext.WorkOrderMaterials
        .AsNoTracking()
        .Where(m => m.DocEntry == docEntry && m.LineNumber == lineNumber && m.BomLineId == bomLineId)
        .Select(m => new
        {
          m.Closed,
          m.ConsumptionQuantity,
          m.QuantityPer,
          m.WasteQuantity,
          m.Scrap,
          m.DontBookScrap,
          m.UnitConversionFactor
        })
        .FirstOrDefaultAsync(ct);

      // A closed component, or one that no longer exists, requires nothing.
      if (component is null || component.Closed) return decimal.Zero;

      var position = await beasContext.WorkOrdersPositions
        .AsNoTracking()
        .Where(p => p.DocEntry == docEntry && p.LineNumber == lineNumber)
        .Select(p => new { p.QuantityConsumption, p.QuantityWaste })
        .FirstOrDefaultAsync(ct);

      // A missing position contributes zero to the production quantity.
      decimal production = (position?.QuantityConsumption ?? decimal.Zero) + (position?.QuantityWaste ?? decimal.Zero);
      decimal per = component.QuantityPer ?? decimal.Zero;
      // Production is converted into a count of units per QuantityPer; for example, 20 / 4 gives
      // 5, and a zero or null QuantityPer falls back to 1.
      decimal produced = per == decimal.Zero ? decimal.One : production / per;
      // Any non-zero DontBookScrap value excludes scrap from the requirement.
      decimal scrap = component.DontBookScrap.GetValueOrDefault() != 0 ? decimal.Zero : (component.Scrap ?? decimal.Zero);
      // A null or zero factor becomes 1, which keeps the division below defined.
      decimal ratio = (component.UnitConversionFactor ?? decimal.Zero) != decimal.Zero ? component.UnitConversionFactor!.Value : decimal.One;

      // Example: produced 5, consumption 2, waste 1, scrap 0.5 and factor 2 give (10 + 1 + 0.5) /
      // 2 = 5.75.
      return (produced * (component.ConsumptionQuantity ?? decimal.Zero) + (component.WasteQuantity ?? decimal.Zero) + scrap) / ratio;
    }

    /// <summary>
    /// A refusal carries a reason key and detail text, and leaves the document entry and quantities
    /// unset.
    /// </summary>
    private static WorkOrderMaterialIssueResultDto Refuse(string reasonKey, string detail)
    {
      return new WorkOrderMaterialIssueResultDto
      {
        Issued = false,
        ReasonKey = reasonKey,
        ReasonDetail = detail
      };
    }

    /// <summary>
    /// Returns an empty string rather than null when every candidate is null or blank.
    /// </summary>
    private static string FirstNonEmpty(params string?[] candidates)
    {
      return candidates.Select(c => (c ?? "").Trim()).FirstOrDefault(c => c.Length > 0) ?? "";
    }

    /// <summary>
    /// Blank project or cost-centre codes are sent as null, and other values are sent trimmed.
    /// </summary>
    private static string? EmptyToNull(string? value)
    {
      return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    private static int ReadDocEntry(global::System.Text.Json.JsonDocument document)
    {
      // The check fails both when the property is absent and when it is not a number that fits in
      // an int.
      if (!document.RootElement.TryGetProperty("DocEntry", out var entry) || !entry.TryGetInt32(out var number))
      {
        throw new InvalidOperationException("SAP accepted the goods issue but returned no DocEntry; the document may exist without being reported here.");
      }

      return number;
    }
  }
}
