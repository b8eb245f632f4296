using BeasBusiness.Data;
using BeasBusiness.Others.Configurator;

namespace BeasBusiness.Others.WorkOrders.Explosion;

// One formula assignment that cannot be settled without an answer or cannot be evaluated.
internal sealed record ExplosionFormulaQuestion(
	string StructureCode,
	string Target,
	int PositionId,
	string Field,
	string? VariableId,
	string Reason);

internal static class ExplosionFormulaCheck
{
	// The first pending CAFT question over the sites, scanned in their given order.
	internal static async Task<ExplosionFormulaQuestion?> FindQuestionAsync(
		BeasDbContext beasContext, int docEntry, IReadOnlyList<ExplosionFormulaSite> sites, CancellationToken ct)
	{
		// Skips both loads when there is nothing to check.
		if (sites.Count == 0)
			return null;

		// Every item the formulas can read: the structure's own items and every position item.
		var itemCodes = sites
			.Select(site => site.ItemCode ?? string.Empty)
			.Concat(sites.Select(site => (site.Position.ItemCode ?? string.Empty).Trim()))
			.Where(code => code.Length > 0)
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.ToList();

		var definitions = await CaftDataLoader.LoadDefinitionsAsync(beasContext, ct);
		var dataSource = await CaftDataLoader.LoadDataSourceAsync(beasContext, docEntry, itemCodes, ct);

		// Each site is resolved in its own evaluation scope.
		foreach (var site in sites)
		{
			// A fresh stack per site keeps one site's computed variables out of the next;
			// non-interactive so a missing answer is reported, not asked for.
			var resolver = new CaftResolver(definitions, dataSource, new CaftVariableStack());
			var question = FindQuestion(site, docEntry, resolver);
			if (question is not null)
				return question;
		}

		return null;
	}

	// The first assignment whose variable has no stored answer, or that cannot be evaluated.
	private static ExplosionFormulaQuestion? FindQuestion(
		ExplosionFormulaSite site, int docEntry, CaftResolver resolver)
	{
		var assignments = CaftInfoParser.Parse(site.CaftInfo);
		if (assignments.Count == 0)
			return null;

		var context = BuildContext(site, docEntry);
		foreach (var assignment in assignments)
		{
			// Each assignment sees the shared context with its own field; the variables dictionary
			// stays shared across them.
			var assignmentContext = context with { Field = assignment.Field };
			CaftResolution resolution;
			try
			{
				resolution = resolver.Resolve(assignment, assignmentContext);
			}
			catch (CaftEvaluationException evaluation)
			{
				// An evaluation failure becomes a reported question instead of ending the scan.
				resolution = CaftResolution.Unsupported(evaluation.Message);
			}
			if (resolution.NeedsInput)
			{
				var variable = resolution.PendingVariable.Name.Trim();
				return Question(site, assignment, variable, $"the variable '{variable}' has no stored answer");
			}
			if (resolution.IsUnsupported)
				return Question(site, assignment, null, resolution.UnsupportedReason);

			// Later assignments may read what this one computed.
			context.BeasVariables["e_" + assignment.Field.ToLowerInvariant()] = resolution.Value ?? string.Empty;
		}
		return null;
	}

	private static ExplosionFormulaQuestion Question(
		ExplosionFormulaSite site, CaftAssignment assignment, string? variable, string reason) =>
		new(site.StructureCode.Trim(), site.Target, site.PositionId, assignment.Field, variable, reason);

	private static CaftRowContext BuildContext(ExplosionFormulaSite site, int docEntry) =>
		CaftRowContext.ForRow(
			site.Master, docEntry, site.Position.LineNumber, site.PositionId,
			site.ItemCode, site.Position.Configuration, site.Position.QuantityConsumption.GetValueOrDefault() + site.Position.QuantityWaste.GetValueOrDefault());
}
