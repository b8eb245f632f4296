/*
 * Flat transfer shapes for a sales-order-to-production list. Each row is identified by DocEntry,
 * ObjType and LineNum and carries partner, item, warehouse and quantity data; a wrapper holds the
 * rows together with a total count.
 */
namespace BeasBusiness.Models.SalesOrderToProduction;

public class SalesOrderToProductionDto
{
    /// <summary>
    /// Every string defaults to an empty string and every number to zero, so only CreateDate and
    /// ShipDate can be null, and a missing source value looks the same as an empty or zero one.
    /// </summary>
    public int DocEntry { get; set; }

    public string ObjType { get; set; } = "";

    public int LineNum { get; set; }

    public int DocNum { get; set; }

    public string CardCode { get; set; } = "";

    public string CardName { get; set; } = "";

    public string ItemCode { get; set; } = "";

    public string Description { get; set; } = "";

    public string Warehouse { get; set; } = "";

    public string WarehouseName { get; set; } = "";

    public string Source { get; set; } = "";

    public string UoM { get; set; } = "";

    public string Version { get; set; } = "";

    public string Project { get; set; } = "";

    public string VRI { get; set; } = "";

    public string ShortVariant { get; set; } = "";

    public string NumAtCard { get; set; } = "";

    public string DrawingNumber { get; set; } = "";

    public DateTime? CreateDate { get; set; }

    public decimal Quantity { get; set; }

    public decimal OpenQty { get; set; }

    public decimal RemainingQty { get; set; }

    public DateTime? ShipDate { get; set; }

    public decimal OnHand { get; set; }

    public decimal OnOrder { get; set; }

    public decimal IsCommitted { get; set; }

    public int Position { get; set; }

    public decimal OrderOnHand { get; set; }

    public int ItmsGrpCod { get; set; }

    public string OrderType { get; set; } = "";

    public string BranchName { get; set; } = "";
}

/// <summary>
/// TotalCount is a separate property, not derived from Items, so it can differ from Items.Count.
/// </summary>
public class SalesOrderToProductionResponseDto
{
    public int TotalCount { get; set; }
    public List<SalesOrderToProductionDto> Items { get; set; } = new();
}
