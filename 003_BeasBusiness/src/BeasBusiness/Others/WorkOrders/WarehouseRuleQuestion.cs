/*
 * Criteria a warehouse rule lookup matches against; ExcludeOnlyQc drops rules flagged OnlyQc.
 */
namespace BeasBusiness.Others.WorkOrders;
internal sealed record WarehouseRuleQuestion(string DocType, string ItemCode, string RuleGroup,
    string Warehouse, string FromWarehouse, string Customer, string Project, bool ExcludeOnlyQc = false);
