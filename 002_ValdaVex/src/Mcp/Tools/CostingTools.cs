/*
 * Exposes read-only MCP tools that search costing master and work-order calculation data. Every
 * tool follows the same steps. It clamps the row limit, starts from the repository's queryable,
 * and adds one Where per supplied filter, so the filters combine with AND. It then sorts, takes
 * the limited number of rows and runs the query asynchronously. The query runs inside
 * McpToolExecutor.ExecuteJsonAsync, which receives the logger, the tool name and the query
 * delegate, and produces the CallToolResult.
 */
using System.ComponentModel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// The class holds no state; each static tool gets its repository, logger and cancellation token as
/// parameters, so tools share nothing between calls.
/// </summary>
[McpServerToolType]
public sealed class CostingTools
{
	[McpServerTool(Name = "calculation_schemas_list"), Description("Lists costing calculation schemas by code or description.")]
	public static Task<CallToolResult> ListCalculationSchemasAsync(
		ICalculationSchemasRepository calculationSchemas,
		ILogger<CostingTools> logger,
		[Description("Text contained in the schema code. Case-sensitive on HANA databases.")]
		string? code = null,
		[Description("Text contained in the schema description. Case-sensitive on HANA databases.")]
		string? description = null,
		[Description("Maximum rows to return (1-200, default 50).")]
		int? limit = null,
		CancellationToken cancellationToken = default)
	{
		// The tool name passed here matches the attribute's Name, so logs from the executor can be
		// tied to the tool that ran.
		return McpToolExecutor.ExecuteJsonAsync(logger, "calculation_schemas_list", async () =>
		{
			// A missing limit becomes 50, and out-of-range values are pinned, so 0 or -5 give 1
			// and 500 gives 200.
			var take = Math.Clamp(limit ?? 50, 1, 200);
			// Nothing hits the database yet: the Where calls below only extend the query, which EF
			// Core runs once at ToListAsync.
			var query = calculationSchemas.Get();
			// An empty string counts as no filter, like null, but a whitespace-only value is still
			// applied as a substring match.
			if (!string.IsNullOrEmpty(code))
			{
				// Code is matched without a null check, unlike Description below, so the query
				// treats Code as always present.
				query = query.Where(x => x.Code.Contains(code));
			}

			if (!string.IsNullOrEmpty(description))
			{
				// Rows with a null description are dropped only when a description filter is
				// given; otherwise they stay in the result.
				query = query.Where(x => x.Description != null && x.Description.Contains(description));
			}

			// Sorting before Take makes the limit pick the first rows by code rather than whatever
			// order the database returns.
			return await query.OrderBy(x => x.Code).Take(take).ToListAsync(cancellationToken);
		});
	}

	[McpServerTool(Name = "cost_centers_search"), Description("Searches cost centers by code or name.")]
	public static Task<CallToolResult> SearchCostCentersAsync(
		ICostCentersRepository costCenters,
		ILogger<CostingTools> logger,
		[Description("Text contained in the cost center code. Case-sensitive on HANA databases.")]
		string? code = null,
		[Description("Text contained in the cost center name. Case-sensitive on HANA databases.")]
		string? name = null,
		[Description("Maximum rows to return (1-200, default 50).")]
		int? limit = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "cost_centers_search", async () =>
		{
			// Same limit rule as the schema list: null gives 50, and values are held to 1..200.
			var take = Math.Clamp(limit ?? 50, 1, 200);
			var query = costCenters.Get();
			if (!string.IsNullOrEmpty(code))
			{
				query = query.Where(x => x.Code.Contains(code));
			}

			if (!string.IsNullOrEmpty(name))
			{
				// The null guard excludes cost centers without a name whenever a name filter is
				// supplied.
				query = query.Where(x => x.Name != null && x.Name.Contains(name));
			}

			// The results are sorted by code and limited the same way as the other code-based
			// lists.
			return await query.OrderBy(x => x.Code).Take(take).ToListAsync(cancellationToken);
		});
	}

	[McpServerTool(Name = "cost_carriers_search"), Description("Searches cost carriers by code or description.")]
	public static Task<CallToolResult> SearchCostCarriersAsync(
		ICostCarriersRepository costCarriers,
		ILogger<CostingTools> logger,
		[Description("Text contained in the cost carrier code. Case-sensitive on HANA databases.")]
		string? code = null,
		[Description("Text contained in the cost carrier description. Case-sensitive on HANA databases.")]
		string? description = null,
		[Description("Maximum rows to return (1-200, default 50).")]
		int? limit = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "cost_carriers_search", async () =>
		{
			// Same limit clamping: a limit of 1000 returns at most 200 rows.
			var take = Math.Clamp(limit ?? 50, 1, 200);
			var query = costCarriers.Get();
			if (!string.IsNullOrEmpty(code))
			{
				query = query.Where(x => x.Code.Contains(code));
			}

			if (!string.IsNullOrEmpty(description))
			{
				// Both filters must match when both are given; for example, code "A" and
				// description "B" need both substrings.
				query = query.Where(x => x.Description != null && x.Description.Contains(description));
			}

			return await query.OrderBy(x => x.Code).Take(take).ToListAsync(cancellationToken);
		});
	}

	[McpServerTool(Name = "precalculations_search"), Description("Searches precalculations (cost estimates) by item or customer.")]
	public static Task<CallToolResult> SearchPrecalculationsAsync(
		IPrecalculationsRepository precalculations,
		ILogger<CostingTools> logger,
		[Description("Text contained in the item code. Case-sensitive on HANA databases.")]
		string? itemCode = null,
		[Description("Customer card code to match exactly.")]
		string? customerCode = null,
		[Description("Maximum rows to return (1-200, default 50).")]
		int? limit = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "precalculations_search", async () =>
		{
			// The same limit rule applies, so passing only a customer code still returns no more
			// than 50 rows by default.
			var take = Math.Clamp(limit ?? 50, 1, 200);
			var query = precalculations.Get();
			if (!string.IsNullOrEmpty(itemCode))
			{
				// The item code is nullable here, so the guard keeps rows without an item out of a
				// filtered search.
				query = query.Where(x => x.ItemCode != null && x.ItemCode.Contains(itemCode));
			}

			if (!string.IsNullOrEmpty(customerCode))
			{
				// The customer filter uses equality, not Contains, so a partial card code matches
				// nothing.
				query = query.Where(x => x.CustomerCode == customerCode);
			}

			// Results are ordered by Id, so the lowest ids fill the limit first.
			return await query.OrderBy(x => x.Id).Take(take).ToListAsync(cancellationToken);
		});
	}

	[McpServerTool(Name = "work_order_calculation_headers_search"), Description("Searches work order calculation headers by document entry or schema.")]
	public static Task<CallToolResult> SearchWorkOrderCalculationHeadersAsync(
		IWorkOrderCalculationHeadersRepository workOrderCalculationHeaders,
		ILogger<CostingTools> logger,
		[Description("Work order document entry (DocEntry) to match exactly.")]
		int? docEntry = null,
		[Description("Calculation schema id to match exactly.")]
		string? schemaId = null,
		[Description("Maximum rows to return (1-200, default 50).")]
		int? limit = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "work_order_calculation_headers_search", async () =>
		{
			var take = Math.Clamp(limit ?? 50, 1, 200);
			var query = workOrderCalculationHeaders.Get();
			// Only null skips this filter; a docEntry of 0 is applied and matches only rows with
			// DocEntry 0.
			if (docEntry.HasValue)
			{
				query = query.Where(x => x.DocEntry == docEntry.Value);
			}

			if (!string.IsNullOrEmpty(schemaId))
			{
				query = query.Where(x => x.SchemaId == schemaId);
			}

			// ThenBy on LineNumber keeps one document's lines in sequence, so a limit that cuts a
			// document off still returns its first lines.
			return await query.OrderBy(x => x.DocEntry).ThenBy(x => x.LineNumber).Take(take).ToListAsync(cancellationToken);
		});
	}

	[McpServerTool(Name = "work_order_calculation_schemas_list"), Description("Lists work order calculation schema lines, optionally for one document entry.")]
	public static Task<CallToolResult> ListWorkOrderCalculationSchemasAsync(
		IWorkOrderCalculationSchemasRepository workOrderCalculationSchemas,
		ILogger<CostingTools> logger,
		[Description("Work order document entry (DocEntry) to match exactly.")]
		int? docEntry = null,
		[Description("Maximum rows to return (1-200, default 50).")]
		int? limit = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "work_order_calculation_schemas_list", async () =>
		{
			var take = Math.Clamp(limit ?? 50, 1, 200);
			var query = workOrderCalculationSchemas.Get();
			// Without a docEntry, lines from all documents are listed, ordered by document and
			// then by line.
			if (docEntry.HasValue)
			{
				query = query.Where(x => x.DocEntry == docEntry.Value);
			}

			// This uses the same two-key ordering as the header search, so the limit takes the
			// lowest document entries first.
			return await query.OrderBy(x => x.DocEntry).ThenBy(x => x.LineNumber).Take(take).ToListAsync(cancellationToken);
		});
	}

	[McpServerTool(Name = "material_groups_list"), Description("Lists material groups by code or description.")]
	public static Task<CallToolResult> ListMaterialGroupsAsync(
		IMaterialGroupsRepository materialGroups,
		ILogger<CostingTools> logger,
		[Description("Text contained in the material group code. Case-sensitive on HANA databases.")]
		string? code = null,
		[Description("Text contained in the material group description. Case-sensitive on HANA databases.")]
		string? description = null,
		[Description("Maximum rows to return (1-200, default 50).")]
		int? limit = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "material_groups_list", async () =>
		{
			var take = Math.Clamp(limit ?? 50, 1, 200);
			var query = materialGroups.Get();
			if (!string.IsNullOrEmpty(code))
			{
				// The code is matched as a substring, so "10" also finds "110" and "1001".
				query = query.Where(x => x.Code.Contains(code));
			}

			if (!string.IsNullOrEmpty(description))
			{
				query = query.Where(x => x.Description != null && x.Description.Contains(description));
			}

			// The results are sorted by code before the limit is applied.
			return await query.OrderBy(x => x.Code).Take(take).ToListAsync(cancellationToken);
		});
	}

	[McpServerTool(Name = "material_group_surcharges_list"), Description("Lists material group surcharge lines, optionally for one material group.")]
	public static Task<CallToolResult> ListMaterialGroupSurchargesAsync(
		IMaterialGroupSurchargesRepository materialGroupSurcharges,
		ILogger<CostingTools> logger,
		[Description("Material group code to match exactly.")]
		string? materialGroupCode = null,
		[Description("Maximum rows to return (1-200, default 50).")]
		int? limit = null,
		CancellationToken cancellationToken = default)
	{
		return McpToolExecutor.ExecuteJsonAsync(logger, "material_group_surcharges_list", async () =>
		{
			var take = Math.Clamp(limit ?? 50, 1, 200);
			var query = materialGroupSurcharges.Get();
			// An empty or null code lists surcharge lines of every material group, subject to the
			// limit.
			if (!string.IsNullOrEmpty(materialGroupCode))
			{
				// The match is exact and case-sensitive in the comparison the database applies,
				// unlike the Contains filters elsewhere.
				query = query.Where(x => x.MaterialGroupCode == materialGroupCode);
			}

			// Lines are grouped by material group code and ordered by EntryNumber inside each
			// group.
			return await query.OrderBy(x => x.MaterialGroupCode).ThenBy(x => x.EntryNumber).Take(take).ToListAsync(cancellationToken);
		});
	}
}
