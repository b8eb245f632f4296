/*
 * Exposes quality-control reference tables to MCP clients as seven read-only search and list
 * tools. Each static method gets its repository and logger by injection and starts from the
 * repository's base query. It narrows that query with optional filters, orders it, and hands it to
 * McpPaging.ToPageAsync with the caller's skip and limit. The whole body runs inside
 * McpToolExecutor.ExecuteJsonAsync, which receives the tool name and logger and produces the
 * CallToolResult. Text filters go through McpSearch.WhereContainsText, while id filters are plain
 * equality applied only when a value is given; the tools share no state, so calls may come in any
 * order.
 */
using System.ComponentModel;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models;
using BeasBusiness.Models.QcBatchToVerify;
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcSample;
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Models.QcValuation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Tools;

/// <summary>Quality-control reference data: inspection plans, templates, groups, valuations, samples. Read-only.</summary>
[McpServerToolType]
public sealed class QcPlanTools
{
    /// <summary>
    /// The attributes register the tool under this name and gate it behind the qc-inspection-plans
    /// permission. Clients read the Description strings, so the 1-200 range and default of 50
    /// stated there must match how McpPaging treats limit.
    /// </summary>
    [McpServerTool(Name = "qc_inspection_plans_search", ReadOnly = true, Idempotent = true, OpenWorld = false),
     Description("Searches QC inspection plans by item, group, or customer."), RequirePermission("qc-inspection-plans")]
    public static async Task<CallToolResult> SearchQcInspectionPlansAsync(
        IQcInspectionPlansRepository qcInspectionPlans, ILogger<QcPlanTools> logger,
        [Description("Text contained in the item code. Case-insensitive, matches anywhere in the text.")] string? itemCode = null,
        [Description("QC group id to match exactly.")] string? groupId = null,
        [Description("Customer id to match exactly.")] string? customerId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) => await McpToolExecutor.ExecuteJsonAsync(logger, "qc_inspection_plans_search", async () =>
    {
        var query = qcInspectionPlans.Get();
        // WhereContainsText is called even when itemCode is null or empty, so skipping a blank
        // text filter is left to that helper; the exact-match filters below check for blanks
        // themselves.
        query = McpSearch.WhereContainsText(query, itemCode, x => x.ItemCode);
        // An empty string counts as no filter, so groupId "" returns plans of every group rather
        // than plans with an empty group id.
        if (!string.IsNullOrEmpty(groupId)) query = query.Where(x => x.GroupId == groupId);
        if (!string.IsNullOrEmpty(customerId)) query = query.Where(x => x.CustomerId == customerId);
        // Ordering comes before paging so that skip counts rows in a fixed sequence. CustomerId
        // breaks ties between plans of the same item; without it, those plans could swap places
        // between page requests, and NextSkip would then skip or repeat rows.
        return await McpPaging.ToPageAsync(query.OrderBy(x => x.ItemCode).ThenBy(x => x.CustomerId), skip, limit, cancellationToken);
    });

    /// <summary>
    /// Template search combines two independent text filters with the exact group filter. Each
    /// Where narrows the previous query, so every filter given must hold at once.
    /// </summary>
    [McpServerTool(Name = "qc_templates_search", ReadOnly = true, Idempotent = true, OpenWorld = false),
     Description("Searches QC templates (inspection characteristics) by code, description, or group."), RequirePermission("qc-templates")]
    public static async Task<CallToolResult> SearchQcTemplatesAsync(
        IQcTemplatesRepository qcTemplates, ILogger<QcPlanTools> logger,
        [Description("Text contained in the template code. Case-insensitive, matches anywhere in the text.")] string? code = null,
        [Description("Text contained in the template description. Case-insensitive, matches anywhere in the text.")] string? description = null,
        [Description("QC group id to match exactly.")] string? groupId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) => await McpToolExecutor.ExecuteJsonAsync(logger, "qc_templates_search", async () =>
    {
        var query = qcTemplates.Get();
        query = McpSearch.WhereContainsText(query, code, x => x.Code);
        query = McpSearch.WhereContainsText(query, description, x => x.Description);
        if (!string.IsNullOrEmpty(groupId)) query = query.Where(x => x.GroupId == groupId);
        // Results come back in code order, and skip and limit are passed on unchanged for the
        // paging helper to apply.
        return await McpPaging.ToPageAsync(query.OrderBy(x => x.Code), skip, limit, cancellationToken);
    });

    /// <summary>
    /// Groups have no id filter: only the code and description text narrow the list, and with
    /// neither given the tool pages through all groups.
    /// </summary>
    [McpServerTool(Name = "qc_groups_list", ReadOnly = true, Idempotent = true, OpenWorld = false),
     Description("Lists QC groups by code or description."), RequirePermission("qc-groups")]
    public static async Task<CallToolResult> ListQcGroupsAsync(
        IQcGroupsRepository qcGroups, ILogger<QcPlanTools> logger,
        [Description("Text contained in the group code. Case-insensitive, matches anywhere in the text.")] string? code = null,
        [Description("Text contained in the group description. Case-insensitive, matches anywhere in the text.")] string? description = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) => await McpToolExecutor.ExecuteJsonAsync(logger, "qc_groups_list", async () =>
    {
        var query = qcGroups.Get();
        query = McpSearch.WhereContainsText(query, code, x => x.Code);
        query = McpSearch.WhereContainsText(query, description, x => x.Description);
        return await McpPaging.ToPageAsync(query.OrderBy(x => x.Code), skip, limit, cancellationToken);
    });

    /// <summary>
    /// Valuations are filtered only by group; without groupId, every valuation is listed, ordered
    /// by ValuationId.
    /// </summary>
    [McpServerTool(Name = "qc_valuations_list", ReadOnly = true, Idempotent = true, OpenWorld = false),
     Description("Lists QC valuations (assessment codes), optionally within one group."), RequirePermission("qc-valuations")]
    public static async Task<CallToolResult> ListQcValuationsAsync(
        IQcValuationsRepository qcValuations, ILogger<QcPlanTools> logger,
        [Description("QC group id to match exactly.")] string? groupId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) => await McpToolExecutor.ExecuteJsonAsync(logger, "qc_valuations_list", async () =>
    {
        var query = qcValuations.Get();
        if (!string.IsNullOrEmpty(groupId)) query = query.Where(x => x.GroupId == groupId);
        return await McpPaging.ToPageAsync(query.OrderBy(x => x.ValuationId), skip, limit, cancellationToken);
    });

    /// <summary>
    /// Sample search starts from open QC orders unless includeClosed is set, then adds the item
    /// text filter and the document number filter.
    /// </summary>
    [McpServerTool(Name = "qc_samples_search", ReadOnly = true, Idempotent = true, OpenWorld = false),
     Description("Searches QC samples by item or inspection document number."), RequirePermission("qc-samples")]
    public static async Task<CallToolResult> SearchQcSamplesAsync(
        IQcSamplesRepository qcSamples, ILogger<QcPlanTools> logger,
        [Description("Text contained in the item code. Case-insensitive, matches anywhere in the text.")] string? itemCode = null,
        [Description("Inspection document number to match exactly.")] int? documentNumber = null,
        [Description("Also return samples of closed QC orders. Default false: open orders only, as the QC Samples list opens.")] bool includeClosed = false,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) => await McpToolExecutor.ExecuteJsonAsync(logger, "qc_samples_search", async () =>
    {
        var query = qcSamples.Get();
        // Only rows whose ClosedFlag is exactly "N" count as open. Any other value, including
        // null, is dropped by default and appears only with includeClosed = true.
        if (!includeClosed) query = query.Where(x => x.ClosedFlag == "N");
        query = McpSearch.WhereContainsText(query, itemCode, x => x.ItemCode);
        // This tests HasValue rather than checking for non-zero, so documentNumber = 0 still
        // filters for document 0.
        if (documentNumber.HasValue) query = query.Where(x => x.DocumentNumber == documentNumber.Value);
        // Document number, charge id and node id together set the sort order, so samples of one
        // document stay together and are listed charge by charge, node by node.
        return await McpPaging.ToPageAsync(query.OrderBy(x => x.DocumentNumber).ThenBy(x => x.ChargeId).ThenBy(x => x.NodeId), skip, limit, cancellationToken);
    });

    /// <summary>
    /// Batches awaiting verification can be narrowed by item text and by exact warehouse code;
    /// whsCode "" is treated as absent.
    /// </summary>
    [McpServerTool(Name = "qc_batches_to_verify_search", ReadOnly = true, Idempotent = true, OpenWorld = false),
     Description("Searches batches pending QC verification by item or warehouse."), RequirePermission("qc-batches-to-verify")]
    public static async Task<CallToolResult> SearchQcBatchesToVerifyAsync(
        IQcBatchesToVerifyRepository qcBatchesToVerify, ILogger<QcPlanTools> logger,
        [Description("Text contained in the item code. Case-insensitive, matches anywhere in the text.")] string? itemCode = null,
        [Description("Warehouse code to match exactly.")] string? whsCode = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) => await McpToolExecutor.ExecuteJsonAsync(logger, "qc_batches_to_verify_search", async () =>
    {
        var query = qcBatchesToVerify.Get();
        query = McpSearch.WhereContainsText(query, itemCode, x => x.ItemCode);
        if (!string.IsNullOrEmpty(whsCode)) query = query.Where(x => x.WhsCode == whsCode);
        // The six sort keys go from item to batch number and warehouse, then to the QC order key,
        // generation and node. This keeps a fixed paging order when one batch of an item has
        // several pending QC order nodes in a warehouse.
        return await McpPaging.ToPageAsync(query.OrderBy(x => x.ItemCode).ThenBy(x => x.DistNumber).ThenBy(x => x.WhsCode).ThenBy(x => x.QcOrderKey).ThenBy(x => x.QcOrderGeneration).ThenBy(x => x.QcOrderNodeId), skip, limit, cancellationToken);
    });

    /// <summary>
    /// Blockage reasons combine a code text filter with an exact group filter and are paged in code
    /// order.
    /// </summary>
    [McpServerTool(Name = "qc_blockage_reasons_list", ReadOnly = true, Idempotent = true, OpenWorld = false),
     Description("Lists QC blockage reasons by code or group."), RequirePermission("qc-blockage-reasons")]
    public static async Task<CallToolResult> ListQcBlockageReasonsAsync(
        IQcBlockageReasonsRepository qcBlockageReasons, ILogger<QcPlanTools> logger,
        [Description("Text contained in the blockage reason code. Case-insensitive, matches anywhere in the text.")] string? code = null,
        [Description("QC group id to match exactly.")] string? groupId = null,
        [Description("Maximum rows to return (1-200, default 50).")] int? limit = null,
        [Description("Rows to skip before the first one returned, for paging (default 0). Use NextSkip from the previous page.")] int? skip = null,
        CancellationToken cancellationToken = default) => await McpToolExecutor.ExecuteJsonAsync(logger, "qc_blockage_reasons_list", async () =>
    {
        var query = qcBlockageReasons.Get();
        query = McpSearch.WhereContainsText(query, code, x => x.Code);
        if (!string.IsNullOrEmpty(groupId)) query = query.Where(x => x.GroupId == groupId);
        return await McpPaging.ToPageAsync(query.OrderBy(x => x.Code), skip, limit, cancellationToken);
    });
}
