/*
 * Exposes seven read-only MCP search and list tools over QC master data: inspection plans,
 * templates, groups, valuations, samples, batches pending verification and blockage reasons. Each
 * tool follows the same steps. It clamps the limit to 1–200 with a default of 50, starts from the
 * repository's Get() query, and adds a Where for each argument that was supplied. It then orders
 * by a key, applies Take and materializes with ToListAsync. McpToolExecutor.ExecuteJsonAsync runs
 * each lambda under its tool name and returns the list as a string. Filters stack with AND, and
 * null or empty strings both mean no filter. Filtering, ordering and limiting all happen on the
 * query before ToListAsync.
 */
using System.ComponentModel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using BeasBusiness.Models.QcBatchToVerify;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcSample;
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Models.QcValuation;
using BeasBusiness.Services.Repositories.Entities;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>
/// Holds only static tool methods; repositories and loggers come in per call as method parameters,
/// not through a constructor.
/// </summary>
[McpServerToolType]
public sealed class QcPlanTools
{
    /// <summary>
    /// The item code is a substring match, while group and customer are exact matches; for example,
    /// itemCode "100" with groupId "G1" returns plans whose code contains "100" and whose group is
    /// exactly "G1".
    /// </summary>
    [McpServerTool(Name = "qc_inspection_plans_search")]
    [Description("Searches QC inspection plans by item, group, or customer.")]
    public static Task<string> SearchQcInspectionPlansAsync(
        IQcInspectionPlansRepository qcInspectionPlans,
        ILogger<QcPlanTools> logger,
        [Description("Text contained in the item code. Case-sensitive on HANA databases.")] string? itemCode = null,
        [Description("QC group id to match exactly.")] string? groupId = null,
        [Description("Customer id to match exactly.")] string? customerId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "qc_inspection_plans_search", async () =>
        {
            // Worked clamp: limit 0 becomes 1, 1000 becomes 200 and null becomes 50; the other
            // tools in this class clamp the same way.
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = qcInspectionPlans.Get();
            if (!string.IsNullOrEmpty(itemCode)) query = query.Where(x => x.ItemCode.Contains(itemCode));
            if (!string.IsNullOrEmpty(groupId)) query = query.Where(x => x.GroupId == groupId);
            if (!string.IsNullOrEmpty(customerId)) query = query.Where(x => x.CustomerId == customerId);
            // Ordering by ItemCode before Take means the limit keeps the lowest item codes rather
            // than an arbitrary subset of rows.
            return await query.OrderBy(x => x.ItemCode).Take(take).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// Code and description are substring matches, and the group is an exact match; results are
    /// ordered by Code.
    /// </summary>
    [McpServerTool(Name = "qc_templates_search")]
    [Description("Searches QC templates (inspection characteristics) by code, description, or group.")]
    public static Task<string> SearchQcTemplatesAsync(
        IQcTemplatesRepository qcTemplates,
        ILogger<QcPlanTools> logger,
        [Description("Text contained in the template code. Case-sensitive on HANA databases.")] string? code = null,
        [Description("Text contained in the template description. Case-sensitive on HANA databases.")] string? description = null,
        [Description("QC group id to match exactly.")] string? groupId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "qc_templates_search", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = qcTemplates.Get();
            if (!string.IsNullOrEmpty(code)) query = query.Where(x => x.Code.Contains(code));
            // The null check keeps templates without a description out of description searches;
            // when no description filter is given, those templates are still returned.
            if (!string.IsNullOrEmpty(description)) query = query.Where(x => x.Description != null && x.Description.Contains(description));
            if (!string.IsNullOrEmpty(groupId)) query = query.Where(x => x.GroupId == groupId);
            return await query.OrderBy(x => x.Code).Take(take).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// Offers no exact-id filter; both filters are substring matches.
    /// </summary>
    [McpServerTool(Name = "qc_groups_list")]
    [Description("Lists QC groups by code or description.")]
    public static Task<string> ListQcGroupsAsync(
        IQcGroupsRepository qcGroups,
        ILogger<QcPlanTools> logger,
        [Description("Text contained in the group code. Case-sensitive on HANA databases.")] string? code = null,
        [Description("Text contained in the group description. Case-sensitive on HANA databases.")] string? description = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "qc_groups_list", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = qcGroups.Get();
            if (!string.IsNullOrEmpty(code)) query = query.Where(x => x.Code.Contains(code));
            // Same rule as for templates: groups with no description drop out only when a
            // description filter is supplied.
            if (!string.IsNullOrEmpty(description)) query = query.Where(x => x.Description != null && x.Description.Contains(description));
            return await query.OrderBy(x => x.Code).Take(take).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// The only filter is an exact group id; without it, the first valuations by ValuationId across
    /// all groups are returned.
    /// </summary>
    [McpServerTool(Name = "qc_valuations_list")]
    [Description("Lists QC valuations (assessment codes), optionally within one group.")]
    public static Task<string> ListQcValuationsAsync(
        IQcValuationsRepository qcValuations,
        ILogger<QcPlanTools> logger,
        [Description("QC group id to match exactly.")] string? groupId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "qc_valuations_list", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = qcValuations.Get();
            if (!string.IsNullOrEmpty(groupId)) query = query.Where(x => x.GroupId == groupId);
            return await query.OrderBy(x => x.ValuationId).Take(take).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// documentNumber is an int?, so HasValue rather than string emptiness decides whether it
    /// filters, and 0 counts as a real filter value.
    /// </summary>
    [McpServerTool(Name = "qc_samples_search")]
    [Description("Searches QC samples by item or inspection document number.")]
    public static Task<string> SearchQcSamplesAsync(
        IQcSamplesRepository qcSamples,
        ILogger<QcPlanTools> logger,
        [Description("Text contained in the item code. Case-sensitive on HANA databases.")] string? itemCode = null,
        [Description("Inspection document number to match exactly.")] int? documentNumber = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "qc_samples_search", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = qcSamples.Get();
            // Samples with a null ItemCode are excluded whenever an item filter is given and
            // included otherwise.
            if (!string.IsNullOrEmpty(itemCode)) query = query.Where(x => x.ItemCode != null && x.ItemCode.Contains(itemCode));
            if (documentNumber.HasValue) query = query.Where(x => x.DocumentNumber == documentNumber.Value);
            // Ascending order by document number means the limit keeps the lowest-numbered
            // samples.
            return await query.OrderBy(x => x.DocumentNumber).Take(take).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// The item is a substring match and the warehouse an exact match; results are ordered by item
    /// code.
    /// </summary>
    [McpServerTool(Name = "qc_batches_to_verify_search")]
    [Description("Searches batches pending QC verification by item or warehouse.")]
    public static Task<string> SearchQcBatchesToVerifyAsync(
        IQcBatchesToVerifyRepository qcBatchesToVerify,
        ILogger<QcPlanTools> logger,
        [Description("Text contained in the item code. Case-sensitive on HANA databases.")] string? itemCode = null,
        [Description("Warehouse code to match exactly.")] string? whsCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "qc_batches_to_verify_search", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = qcBatchesToVerify.Get();
            if (!string.IsNullOrEmpty(itemCode)) query = query.Where(x => x.ItemCode.Contains(itemCode));
            if (!string.IsNullOrEmpty(whsCode)) query = query.Where(x => x.WhsCode == whsCode);
            return await query.OrderBy(x => x.ItemCode).Take(take).ToListAsync(cancellationToken);
        });

    /// <summary>
    /// The code is a substring match and the group an exact match; results are ordered by Code, so
    /// the limit keeps the lowest codes.
    /// </summary>
    [McpServerTool(Name = "qc_blockage_reasons_list")]
    [Description("Lists QC blockage reasons by code or group.")]
    public static Task<string> ListQcBlockageReasonsAsync(
        IQcBlockageReasonsRepository qcBlockageReasons,
        ILogger<QcPlanTools> logger,
        [Description("Text contained in the blockage reason code. Case-sensitive on HANA databases.")] string? code = null,
        [Description("QC group id to match exactly.")] string? groupId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        CancellationToken cancellationToken = default)
        => McpToolExecutor.ExecuteJsonAsync(logger, "qc_blockage_reasons_list", async () =>
        {
            var take = Math.Clamp(limit ?? 50, 1, 200);
            var query = qcBlockageReasons.Get();
            if (!string.IsNullOrEmpty(code)) query = query.Where(x => x.Code.Contains(code));
            if (!string.IsNullOrEmpty(groupId)) query = query.Where(x => x.GroupId == groupId);
            return await query.OrderBy(x => x.Code).Take(take).ToListAsync(cancellationToken);
        });
}
