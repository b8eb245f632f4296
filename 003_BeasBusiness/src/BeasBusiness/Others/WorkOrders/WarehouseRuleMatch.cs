/*
 * Target warehouse, bin and production line chosen by a warehouse rule.
 */
namespace BeasBusiness.Others.WorkOrders;

internal sealed record WarehouseRuleMatch(string Warehouse, string BinCode, string ProductionLine);
