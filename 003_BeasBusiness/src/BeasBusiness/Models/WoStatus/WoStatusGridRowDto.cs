/*
 * Carries one row of the work-order status grid, joining work order, position, sales order, item
 * and customer values. NotMapped members are ignored by EF Core and keep their defaults until code
 * fills them after loading. SalesOrderLineLookupDto is a smaller shape that lists one sales-order
 * line with its item and quantity.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Cockpit;

namespace BeasBusiness.Models.WoStatus;

public class WoStatusGridRowDto
{
    public int WoId { get; set; }
    public int WoPosId { get; set; }
    public int SoNumber { get; set; }
    public int? SalesOrderLine { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? CardCode { get; set; }
    public string? CardName { get; set; }
    public decimal QuantityPlanned { get; set; }
    public decimal QuantityMade { get; set; }
    public string Uom { get; set; }
    [NotMapped]
    public string QuantitySummary { get; set; } = "";
    public DateTime? PlanStartDate { get; set; }
    public DateTime? SoDeliveryDate { get; set; }
    public DateTime? WoDeliveryDate { get; set; }
    /// <summary>
    /// Closed and blocked states arrive as int here, unlike the bool Closed and Locked on
    /// WorkOrderDB.
    /// </summary>
    public int IsClosed { get; set; }
    public int IsBlocked { get; set; }
    [NotMapped]
    public List<string> RiskTags { get; set; } = new();
    [NotMapped]
    public WorkOrderProgressDto ProductionProgress { get; set; } = new();
    [NotMapped]
    public int WoStatus { get; set; }
}

public class SalesOrderLineLookupDto
{
    public int LineNum { get; set; }
    public string? ItemCode { get; set; }
    public string? ItemName { get; set; }
    public decimal Quantity { get; set; }
}
