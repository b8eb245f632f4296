/*
 * Defines a flat row that combines document, business partner, item, warehouse and stock fields
 * into one object.
 */
namespace BeasBusiness.Models.SalesOrdersToProductionOrders;

public class SalesOrdersToProductionOrdersDto
{
    /// <summary>
    /// String properties start as empty strings, so a row built without them returns "" instead of
    /// null; only CreateDate, ShipDate and RequestedDeliveryDate can be null.
    /// </summary>
    public string ObjType { get; set; } = "";
    public int DocEntry { get; set; }
    public int LineNum { get; set; }
    public int DocNum { get; set; }
    public string CardCode { get; set; } = "";
    public string CardName { get; set; } = "";
    public DateTime? CreateDate { get; set; }
    public string ItemCode { get; set; } = "";
    public string Description { get; set; } = "";
    public string Warehouse { get; set; } = "";
    public string WarehouseName { get; set; } = "";
    public string Source { get; set; } = "";
    public string UoM { get; set; } = "";
    /// <summary>
    /// Quantity and stock values are non-nullable decimals, so a missing value shows as 0 and
    /// cannot be told apart from a real zero.
    /// </summary>
    public decimal OpenQty { get; set; }
    public decimal RemainingQty { get; set; }
    public decimal Gesamtmenge { get; set; }
    public decimal QuantityFromWarehouse { get; set; }
    public string Version { get; set; } = "";
    public string Project { get; set; } = "";
    public DateTime? ShipDate { get; set; }
    public DateTime? RequestedDeliveryDate { get; set; }
    public string ShortVariant { get; set; } = "";
    /// <summary>
    /// The three flags are plain bools that default to false, so an unset flag reads the same as an
    /// explicit false.
    /// </summary>
    public bool DeliveryConfirmed { get; set; }
    public bool ProductionRelease { get; set; }
    public bool Released { get; set; }
    public decimal OnHand { get; set; }
    public decimal OnOrder { get; set; }
    public decimal IsCommitted { get; set; }
    public string NumAtCard { get; set; } = "";
    public int Position { get; set; }
    public decimal OrderOnHand { get; set; }
    public string DrawingNumber { get; set; } = "";
    public string DIN { get; set; } = "";
    public string MatchCode { get; set; } = "";
    public string RawMaterialCode { get; set; } = "";
    public string ResponsiblePerson { get; set; } = "";
    public string ItemGroupName { get; set; } = "";
    public string OrderType { get; set; } = "";
    public string BranchName { get; set; } = "";
}
