/*
 * Builds one queryable list of incoming supply for MRP by concatenating several source queries,
 * each projected into the same MrpCurrentIncomeDto shape. Sources fixes the list and its order,
 * and Get folds it into a single query. Each row gets a Kind tag and a Key that starts with that
 * kind, so rows from different sources stay apart. Every projection assigns every DTO member, with
 * null or fixed values where a source has no data, so that the concatenated query has one
 * consistent shape.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.MrpOrder;
using BeasBusiness.Models.PurchaseQuotation;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.Views.MrpCurrentIncome;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.MrpCurrentIncome;

public partial class MrpCurrentIncomeService(BeasDbContext beasContext) : IMrpCurrentIncomeRepository
{
    /// <summary>
    /// Kind values tag which source a row came from and form the first segment of its Key.
    /// </summary>
    internal const string KindPurchaseOrder = "PurchaseOrder";
    internal const string KindTransferRequest = "TransferRequest";
    internal const string KindPurchaseQuotation = "PurchaseQuotation";
    internal const string KindBeasPurchaseRequest = "BeasPurchaseRequest";
    internal const string KindBeasProductionRequest = "BeasProductionRequest";
    internal const string KindWorkOrder = "WorkOrder";
    internal const string KindWorkOrderByProduct = "WorkOrderByProduct";
    internal const string KindSapPurchaseRequest = "SapPurchaseRequest";
    internal const string KindReservation = "Reservation";

    private const string OpenLineStatus = "O";
    /// <summary>
    /// Database flag value compared against, so IsGrossPrice is true only for exactly "Y".
    /// </summary>
    private const string YesFlag = "Y";
    /// <summary>
    /// A Beas request whose Typ equals "F" is treated as a production request; any other Typ, null
    /// included, is a purchase request.
    /// </summary>
    private const string ProductionRequestType = "F";
    /// <summary>
    /// Joins the key segments, for example "BeasPurchaseRequest|42" or "Reservation|A100|pc".
    /// </summary>
    private const string KeySeparator = "|";

    /// <summary>
    /// Aggregate without a seed folds left, as ((s1.Concat(s2)).Concat(s3))..., so the result stays
    /// an IQueryable composed into one query, and rows come in Sources order. It throws on an empty
    /// list, so Sources must keep at least one entry.
    /// </summary>
    public IQueryable<MrpCurrentIncomeDto> Get()
        => Sources().Aggregate((union, source) => union.Concat(source));

    /// <summary>
    /// Internal so each source query can also be used on its own; adding a source here adds it to
    /// Get.
    /// </summary>
    internal IReadOnlyList<IQueryable<MrpCurrentIncomeDto>> Sources()
        => [
            PurchaseOrderLines(),
            TransferRequestLines(),
            PurchaseQuotationLines(),
            BeasRequests(),
            WorkOrderPositions(),
            SapPurchaseRequestLines(),
            WorkOrderByProducts(),
            Reservations()
        ];

    /// <summary>
    /// Inner join on ItemCode, so requests without a matching item row are dropped. Only Status
    /// null or 0 is kept. Typ picks both Kind and the Key prefix: Typ "F" with Id 17 gives
    /// "BeasProductionRequest|17". Version falls back from the request to the item's IVersionCode,
    /// then to an empty string. Released is true only when Confirmed is 1; null or any other value
    /// gives false.
    /// </summary>
    private IQueryable<MrpCurrentIncomeDto> BeasRequests()
        => beasContext.MrpOrders.AsNoTracking()
            .Join(
                beasContext.Items.AsNoTracking(),
                request => request.ItemCode,
                item => item.ItemCode,
                (request, item) => new { request, item })
            .Where(h => h.request.Status == null || h.request.Status == 0)
            .Select(h => new MrpCurrentIncomeDto
            {
                Key = (h.request.Typ == ProductionRequestType
                          ? KindBeasProductionRequest
                          : KindBeasPurchaseRequest)
                    + KeySeparator + h.request.Id.ToString(),
                ItemCode = h.item.ItemCode,
                Kind = h.request.Typ == ProductionRequestType
                    ? KindBeasProductionRequest
                    : KindBeasPurchaseRequest,
                IsBeasRequest = true,
                DeliveryDate = h.request.DeliveryDate,
                CardCode = h.request.CardCode,
                DocNum = null,
                DocEntry = null,
                LineNum = null,
                Quantity = h.request.Quantity,
                Uom = h.item.InventoryUoMCode,
                Price = h.request.Price,
                Currency = h.request.Currency,
                IsGrossPrice = h.request.IsGrossPrice == YesFlag,
                WhsCode = h.request.WhsCode,
                Info = h.request.Info,
                Project = h.request.Project,
                ProductionType = h.request.ProductionType,
                Udf1 = h.request.Udf1,
                Udf2 = h.request.Udf2,
                Udf3 = h.request.Udf3,
                Udf4 = h.request.Udf4,
                AdditionalText = h.request.AdditionalText,
                OriginType = h.request.BaseType,
                OriginDocNum = h.request.BaseDocNum,
                OriginDocEntry = h.request.BaseDocEntry,
                OriginLine = h.request.BaseLine,
                OriginLine2 = h.request.BaseLine2,
                Variant = h.request.ShortVariant,
                Configuration = h.request.Configuration,
                Released = h.request.Confirmed == 1,
                Version = h.request.Version ?? h.item.IVersionCode ?? string.Empty,
                Length = h.request.Length,
                Width = h.request.Width,
                Height = h.request.Height,
                RequestId = h.request.Id
            });

    /// <summary>
    /// Joins reservations to items, then groups by item code and inventory unit and sums Quantity,
    /// giving one row per item and unit. For example, reservations of 3 and 5 for item A100 in "pc"
    /// give one row with Quantity 8 and Key "Reservation|A100|pc"; a null unit gives
    /// "Reservation|A100|". Document and price fields are null and Released is fixed to true.
    /// </summary>
    private IQueryable<MrpCurrentIncomeDto> Reservations()
        => beasContext.Reservations.AsNoTracking()
            .Join(
                beasContext.Items.AsNoTracking(),
                reservation => reservation.ItemCode,
                item => item.ItemCode,
                (reservation, item) => new { reservation, item })
            .GroupBy(
                g => new { g.item.ItemCode, g.item.InventoryUoMCode },
                g => g.reservation.Quantity)
            .Select(byUnit => new MrpCurrentIncomeDto
            {
                Key = KindReservation + KeySeparator + byUnit.Key.ItemCode + KeySeparator
                        + (byUnit.Key.InventoryUoMCode ?? string.Empty),
                ItemCode = byUnit.Key.ItemCode,
                Kind = KindReservation,
                IsBeasRequest = false,
                DeliveryDate = null,
                CardCode = null,
                DocNum = null,
                DocEntry = null,
                LineNum = null,
                Quantity = byUnit.Sum(),
                Uom = byUnit.Key.InventoryUoMCode,
                Price = null,
                Currency = null,
                IsGrossPrice = false,
                WhsCode = null,
                Info = null,
                Project = null,
                ProductionType = null,
                Udf1 = null,
                Udf2 = null,
                Udf3 = null,
                Udf4 = null,
                AdditionalText = null,
                OriginType = null,
                OriginDocNum = null,
                OriginDocEntry = null,
                OriginLine = null,
                OriginLine2 = null,
                Variant = null,
                Configuration = null,
                Released = true,
                Version = null,
                Length = null,
                Width = null,
                Height = null,
                RequestId = null
            });
}
