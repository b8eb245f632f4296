/*
 * Extends GridQuery with optional item, customer, warehouse and date range filters, all nullable
 * so each can be left unset.
 */
using BeasBusiness.Others.Shared;

namespace BeasBusiness.Models.SalesOrdersToProductionOrders;

public class SalesOrdersToProductionOrdersGridQuery : GridQuery
{
    public string? ItemCodes { get; set; }
    public string? CardCode { get; set; }
    public string? Warehouse { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
}
