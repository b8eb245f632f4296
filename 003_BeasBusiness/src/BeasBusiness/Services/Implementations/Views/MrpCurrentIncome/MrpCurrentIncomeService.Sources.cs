/*
 * Each method turns one kind of open inbound line into MrpCurrentIncomeDto as an untracked query
 * that runs only when enumerated. Every source is inner-joined to Items, so a line whose item code
 * has no item row is left out, and Uom is always the item's inventory unit. Purchase-side
 * quantities are open quantities scaled to inventory units; work-order quantities are what is
 * still due. The Key joins the kind, DocEntry and line with KeySeparator, and the kind prefix
 * keeps keys of different sources apart when their numbers coincide.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Views.MrpCurrentIncome;

namespace BeasBusiness.Services.Implementations.Views.MrpCurrentIncome;

// The document sources of the current receipts: open purchase order, transfer request, purchase
// quotation and purchase request lines, open work-order positions and their by-products. Each
// projection sets the members in the order of BeasRequests, so the Concat lines up.
public partial class MrpCurrentIncomeService
{
    /// <summary>Open purchase order lines, in inventory units; the order is released when confirmed.</summary>
    private IQueryable<MrpCurrentIncomeDto> PurchaseOrderLines()
        => from line in beasContext.PurchaseOrderLines.AsNoTracking()
           join doc in beasContext.PurchaseOrders.AsNoTracking() on line.DocEntry equals doc.DocEntry
           join item in beasContext.Items.AsNoTracking() on line.ItemCode equals item.ItemCode
           where line.LineStatus == OpenLineStatus
           select new MrpCurrentIncomeDto
           {
               // Quantity multiplies the open quantity by NumPerMsr, with a null factor read as 1:
               // 5 open units of 12 each gives 60. DeliveryDate takes the line's ShipDate and
               // falls back to the header's DocDueDate. The origin members carry the work order,
               // position and operation the line is linked to. Released is true only when the
               // header's Confirmed equals YesFlag, and Version and the dimensions are copied from
               // the line.
               Key = KindPurchaseOrder + KeySeparator + line.DocEntry.ToString() + KeySeparator + line.LineNum.ToString(),
               ItemCode = item.ItemCode,
               Kind = KindPurchaseOrder,
               IsBeasRequest = false,
               DeliveryDate = line.ShipDate ?? doc.DocDueDate,
               CardCode = doc.CardCode,
               DocNum = doc.DocNum,
               DocEntry = line.DocEntry,
               LineNum = line.LineNum,
               Quantity = line.OpenQuantity * (line.NumPerMsr ?? 1),
               Uom = item.InventoryUoMCode,
               Price = line.Price,
               Currency = line.Currency,
               IsGrossPrice = false,
               WhsCode = line.WarehouseCode,
               Info = null,
               Project = line.Project,
               ProductionType = null,
               Udf1 = null,
               Udf2 = null,
               Udf3 = null,
               Udf4 = null,
               AdditionalText = line.FreeText,
               OriginType = null,
               OriginDocNum = null,
               OriginDocEntry = line.WoId,
               OriginLine = line.WoPosId,
               OriginLine2 = line.WoOperationId,
               Variant = null,
               Configuration = null,
               Released = doc.Confirmed == YesFlag,
               Version = line.Version,
               Length = line.Length,
               Width = line.Width,
               Height = line.Height,
               RequestId = null
           };

    /// <summary>Open transfer request lines, a receipt into their target warehouse.</summary>
    private IQueryable<MrpCurrentIncomeDto> TransferRequestLines()
        => from line in beasContext.TransferRequestLines.AsNoTracking()
           join doc in beasContext.TransferRequests.AsNoTracking() on line.DocEntry equals doc.DocEntry
           join item in beasContext.Items.AsNoTracking() on line.ItemCode equals item.ItemCode
           where line.LineStatus == OpenLineStatus
           select new MrpCurrentIncomeDto
           {
               // Built like the purchase order source, with the same quantity scaling, date
               // fallback and Released rule. The origin comes from BeasBaseType and
               // BeasBaseDocEntry with no origin line, and there is no free text; WhsCode is the
               // line's warehouse.
               Key = KindTransferRequest + KeySeparator + line.DocEntry.ToString() + KeySeparator + line.LineNum.ToString(),
               ItemCode = item.ItemCode,
               Kind = KindTransferRequest,
               IsBeasRequest = false,
               DeliveryDate = line.ShipDate ?? doc.DocDueDate,
               CardCode = doc.CardCode,
               DocNum = doc.DocNum,
               DocEntry = line.DocEntry,
               LineNum = line.LineNum,
               Quantity = line.OpenQuantity * (line.NumPerMsr ?? 1),
               Uom = item.InventoryUoMCode,
               Price = line.Price,
               Currency = line.Currency,
               IsGrossPrice = false,
               WhsCode = line.WarehouseCode,
               Info = null,
               Project = line.Project,
               ProductionType = null,
               Udf1 = null,
               Udf2 = null,
               Udf3 = null,
               Udf4 = null,
               AdditionalText = null,
               OriginType = line.BeasBaseType,
               OriginDocNum = null,
               OriginDocEntry = line.BeasBaseDocEntry,
               OriginLine = null,
               OriginLine2 = null,
               Variant = null,
               Configuration = null,
               Released = doc.Confirmed == YesFlag,
               Version = line.Version,
               Length = line.Length,
               Width = line.Width,
               Height = line.Height,
               RequestId = null
           };

    /// <summary>Open purchase quotation lines.</summary>
    private IQueryable<MrpCurrentIncomeDto> PurchaseQuotationLines()
        => from line in beasContext.PurchaseQuotationLines.AsNoTracking()
           join doc in beasContext.PurchaseQuotations.AsNoTracking() on line.DocEntry equals doc.DocEntry
           join item in beasContext.Items.AsNoTracking() on line.ItemCode equals item.ItemCode
           where line.LineStatus == OpenLineStatus
           select new MrpCurrentIncomeDto
           {
               // DeliveryDate is the line's RequiredDate with no header fallback, so it stays null
               // when the line has none. The origin is the base request type and entry. Quantity
               // and Released follow the purchase order rules.
               Key = KindPurchaseQuotation + KeySeparator + line.DocEntry.ToString() + KeySeparator + line.LineNum.ToString(),
               ItemCode = item.ItemCode,
               Kind = KindPurchaseQuotation,
               IsBeasRequest = false,
               DeliveryDate = line.RequiredDate,
               CardCode = doc.CardCode,
               DocNum = doc.DocNum,
               DocEntry = line.DocEntry,
               LineNum = line.LineNum,
               Quantity = line.OpenQuantity * (line.NumPerMsr ?? 1),
               Uom = item.InventoryUoMCode,
               Price = line.Price,
               Currency = line.Currency,
               IsGrossPrice = false,
               WhsCode = line.WarehouseCode,
               Info = null,
               Project = line.Project,
               ProductionType = null,
               Udf1 = null,
               Udf2 = null,
               Udf3 = null,
               Udf4 = null,
               AdditionalText = null,
               OriginType = line.BaseRequestType,
               OriginDocNum = null,
               OriginDocEntry = line.BaseRequestEntry,
               OriginLine = null,
               OriginLine2 = null,
               Variant = null,
               Configuration = null,
               Released = doc.Confirmed == YesFlag,
               Version = line.Version,
               Length = line.Length,
               Width = line.Width,
               Height = line.Height,
               RequestId = null
           };

    /// <summary>Open SAP purchase request lines.</summary>
    private IQueryable<MrpCurrentIncomeDto> SapPurchaseRequestLines()
        => from line in beasContext.PurchaseRequestLines.AsNoTracking()
           join doc in beasContext.PurchaseRequests.AsNoTracking() on line.DocEntry equals doc.DocEntry
           join item in beasContext.Items.AsNoTracking() on line.ItemCode equals item.ItemCode
           where line.LineStatus == OpenLineStatus
           select new MrpCurrentIncomeDto
           {
               // CardCode prefers the vendor set on the line and falls back to the header's
               // CardCode. Dates, quantity and origin follow the purchase quotation source.
               Key = KindSapPurchaseRequest + KeySeparator + line.DocEntry.ToString() + KeySeparator + line.LineNum.ToString(),
               ItemCode = item.ItemCode,
               Kind = KindSapPurchaseRequest,
               IsBeasRequest = false,
               DeliveryDate = line.RequiredDate,
               CardCode = line.LineVendor ?? doc.CardCode,
               DocNum = doc.DocNum,
               DocEntry = line.DocEntry,
               LineNum = line.LineNum,
               Quantity = line.OpenQuantity * (line.NumPerMsr ?? 1),
               Uom = item.InventoryUoMCode,
               Price = line.Price,
               Currency = line.Currency,
               IsGrossPrice = false,
               WhsCode = line.WarehouseCode,
               Info = null,
               Project = line.Project,
               ProductionType = null,
               Udf1 = null,
               Udf2 = null,
               Udf3 = null,
               Udf4 = null,
               AdditionalText = null,
               OriginType = line.BaseRequestType,
               OriginDocNum = null,
               OriginDocEntry = line.BaseRequestEntry,
               OriginLine = null,
               OriginLine2 = null,
               Variant = null,
               Configuration = null,
               Released = doc.Confirmed == YesFlag,
               Version = line.Version,
               Length = line.Length,
               Width = line.Width,
               Height = line.Height,
               RequestId = null
           };

    /// <summary>Open work-order positions: what they still have to make.</summary>
    private IQueryable<MrpCurrentIncomeDto> WorkOrderPositions()
        => from position in beasContext.WorkOrdersPositions.AsNoTracking()
           join item in beasContext.Items.AsNoTracking() on position.ItemCode equals item.ItemCode
           where position.Closed == false
           select new MrpCurrentIncomeDto
           {
               // Quantity is planned minus made minus manually finished, with null parts read as
               // 0: planned 100, made 30 and 10 finished by hand leaves 60. The result is not
               // clamped, so a position made beyond plan gives a negative value. DocNum repeats
               // DocEntry, there is no price, currency or dimensions, and Released is always true.
               Key = KindWorkOrder + KeySeparator + position.DocEntry.ToString() + KeySeparator + position.LineNumber.ToString(),
               ItemCode = item.ItemCode,
               Kind = KindWorkOrder,
               IsBeasRequest = false,
               DeliveryDate = position.DeliveryDate,
               CardCode = null,
               DocNum = position.DocEntry,
               DocEntry = position.DocEntry,
               LineNum = position.LineNumber,
               Quantity = position.QuantityPlanned - (position.QuantityMade ?? 0) - (position.ManualFinishedQty ?? 0),
               Uom = item.InventoryUoMCode,
               Price = null,
               Currency = null,
               IsGrossPrice = false,
               WhsCode = position.WarehouseCode,
               Info = null,
               Project = position.Project,
               ProductionType = null,
               Udf1 = null,
               Udf2 = null,
               Udf3 = null,
               Udf4 = null,
               AdditionalText = null,
               OriginType = position.BaseType,
               OriginDocNum = null,
               OriginDocEntry = position.BaseEntry,
               OriginLine = position.BaseLine,
               OriginLine2 = null,
               Variant = null,
               Configuration = null,
               Released = true,
               Version = position.Version,
               Length = null,
               Width = null,
               Height = null,
               RequestId = null
           };

    /// <summary>Open by-products of work orders (material lines with a negative stock quantity).</summary>
    private IQueryable<MrpCurrentIncomeDto> WorkOrderByProducts()
        => from material in beasContext.WorkOrderMaterials.AsNoTracking()
           join item in beasContext.Items.AsNoTracking() on material.ItemCode equals item.ItemCode
           where material.Closed == false && material.StockQuantity < 0
           select new MrpCurrentIncomeDto
           {
               // A position can have several by-product lines, so the Key adds BomLineId as a
               // third part, which OriginLine2 repeats. Only open lines with a StockQuantity below
               // 0 are taken. Quantity is TotalQuantityWarehouseUnit minus BookedQuantity, with
               // null read as 0, taken as stored. Released is always true.
               Key = KindWorkOrderByProduct + KeySeparator + material.DocEntry.ToString() + KeySeparator
                     + material.LineNumber.ToString() + KeySeparator + material.BomLineId.ToString(),
               ItemCode = item.ItemCode,
               Kind = KindWorkOrderByProduct,
               IsBeasRequest = false,
               DeliveryDate = material.DeliveryDate,
               CardCode = null,
               DocNum = material.DocEntry,
               DocEntry = material.DocEntry,
               LineNum = material.LineNumber,
               Quantity = material.TotalQuantityWarehouseUnit - (material.BookedQuantity ?? 0),
               Uom = item.InventoryUoMCode,
               Price = null,
               Currency = null,
               IsGrossPrice = false,
               WhsCode = material.WarehouseCode,
               Info = null,
               Project = material.Project,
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
               OriginLine2 = material.BomLineId,
               Variant = null,
               Configuration = null,
               Released = true,
               Version = material.Version,
               Length = null,
               Width = null,
               Height = null,
               RequestId = null
           };
}
