/*
 * Finds the best-ranked warehouse rule line for a document type and item, and returns its trimmed
 * target warehouse, bin and production line. RulesQuery builds the filtered, ordered query, and
 * FindAsync runs it and takes just the first row.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.WorkOrders;

internal static class WorkOrderWarehouseRule
{
	public static async Task<WarehouseRuleMatch?> FindAsync(
		BeasDbContext beasContext,
		WarehouseRuleQuestion question,
		CancellationToken ct)
	{
		// Only the top-ranked rule is used. If that rule has a blank target warehouse, the result
		// is null rather than the next rule.
		WarehouseRuleTarget? rule = await RulesQuery(beasContext, question).FirstOrDefaultAsync(ct);
		string warehouse = rule?.Warehouse?.Trim() ?? "";
		if (rule == null || warehouse == "")
		{
			return null;
		}

		return new WarehouseRuleMatch(warehouse, rule.BinCode?.Trim() ?? "", rule.ProductionLine?.Trim() ?? "");
	}

	internal static IQueryable<WarehouseRuleTarget> RulesQuery(
		BeasDbContext beasContext,
		WarehouseRuleQuestion question)
	{
		string itemCode = question.ItemCode;
		string ruleGroup = question.RuleGroup;
		string warehouse = question.Warehouse;
		string fromWarehouse = question.FromWarehouse;
		string customer = question.Customer;
		string project = question.Project;
		// Rule fields left null or empty act as wildcards. A rule that names a source warehouse
		// matches only when the question supplies that same warehouse.
		IQueryable<WarehouseRuleLineDB> q = beasContext.WarehouseRuleLines
			.AsNoTracking()
			.Where(r => r.DocType == question.DocType
				&& ((r.Code == itemCode && r.Type == "I")
					|| (ruleGroup != "" && r.Code == ruleGroup && r.Type == "G"))
				&& ((r.CardCode ?? "") == "" || r.CardCode == customer)
				&& ((r.ProjectCode ?? "") == "" || r.ProjectCode == project)
				&& ((r.WarehouseCode ?? "") == "" || r.WarehouseCode == warehouse)
				&& ((r.FromWarehouseCode ?? "") == ""
					|| (fromWarehouse != "" && r.FromWarehouseCode == fromWarehouse)));
		if (question.ExcludeOnlyQc)
		{
			q = q.Where(r => (r.OnlyQc ?? 0) == 0);
		}

		// Item rules (Type 'I') rank above group rules ('G'), and within each type a lower SortId
		// wins.
		return q.OrderByDescending(r => r.Type)
			.ThenBy(r => r.SortId)
			.Select(r => new WarehouseRuleTarget(r.ToWarehouseCode, r.ToBinCode, r.ProductionLine));
	}

	internal sealed record WarehouseRuleTarget(string Warehouse, string BinCode, string ProductionLine);
}
