/*
 * Wraps one list of rows with TotalCount; Items starts as an empty list, not null.
 */
namespace BeasBusiness.Models.SalesOrdersToProductionOrders;

public class SalesOrdersToProductionOrdersResponseDto
{
    public int TotalCount { get; set; }
    public List<SalesOrdersToProductionOrdersDto> Items { get; set; } = [];
}
