/*
 * Publishes two read-only MCP resources: a fixed markdown guide and a JSON catalogue of entity set
 * names taken from the OData EDM model. The guide is returned exactly as written. Its tool names,
 * paging shape and authentication notes must therefore be kept in step with the tool classes and
 * auth handlers by hand, because nothing checks them. The catalogue, by contrast, is derived on
 * every read, so it follows the model automatically.
 */
using System.ComponentModel;
using System.Text.Json;
using BeasBusiness.Data;
using Microsoft.OData.Edm;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Resources;

[McpServerResourceType]
public sealed class BeasMcpResources
{
    /// <summary>
    /// The URI template has no parameters, so this is a single fixed resource.
    /// </summary>
    [McpServerResource(UriTemplate = "beas://guide", Name = "beas_usage_guide", MimeType = "text/markdown"),
     Description("How to use the Beas MCP server: tool families, authentication, and query tips.")]
    public static string UsageGuide() => """
        # Beas MCP server

        This server exposes read and (opt-in) write access to a Beas Manufacturing / SAP Business One database.

        ## Tool families
        - **Work orders**: work_orders_search / _get, work_order_positions_list, work_order_routings_list, work_order_materials_list.
        - **Production times**: production_times_* (times booked against operations), time_receipts_search, interruptions_search (resource downtime events).
        - **Resources & QC**: resources_*, qc_* (results, plans, templates, groups, valuations, samples, blockage reasons).
        - **Stock & traceability**: batch_stocks_search, serial_stocks_search, batch_trace (made from / used in), batch_documents_list (a batch's history), beas_journals_search / _get (Beas postings and their log).
        - **Bill of materials**: bill_of_material_headers_search, bill_of_material_explode (multi-level, quantities rolled up).
        - **Purchasing**: open_purchase_order_lines_search, purchase_requests_search, production_requests_search.
        - **Master data**: business_partners_search, warehouses_list, bin_locations_search, personnel_list, tools_list, units_of_measure_list, projects_search.
        - **Planning & costing**: mrp_* (incl. mrp_resource_utilizations_list), aps_scenarios_list, routing/operation_*, calculation_schemas / cost_centers / precalculations, maintenance_* (objects, orders, plans, history), calendar/shift tools.
        - **Analytics**: work_orders_kpis, work_orders_by_status.
        - **Planner**: resource_load_overview (load vs capacity), work_orders_late (with reasons), work_order_shortages (materials), work_order_progress (made/booked vs plan).
        - **Generic**: beas_odata_query for any entity without a dedicated tool; beas_entity_schema to discover its fields first.

        ## Authentication
        Three schemes: an OAuth access token from SAP Business One IAM (when enabled), a session cookie (POST /api/renriza/auth/login) or a Bearer API key. Every tool enforces the same per-resource permission the web client uses, so tools the user cannot open are not listed. API-key sessions are read-only; beas_odata_query needs a cookie session.

        ## Writes
        Write tools ask the user to approve each change through the MCP client (elicitation) before anything is saved. Pass auditReason when the audit configuration requires a change reason for the entity.

        ## Tips
        - List tools return one page: { Items, TotalCount, Skip, HasMore, NextSkip }. Pass NextSkip as skip for the next page, and check TotalCount before concluding that nothing else matches.
        - Text search parameters are case-insensitive and match anywhere in the text; code parameters described as 'exact' must match exactly.
        - Use small limits and $select to keep responses compact.
        - Call beas_entity_schema before beas_odata_query to get exact field names.
        """;

    [McpServerResource(UriTemplate = "beas://schema/entities", Name = "beas_entity_catalog", MimeType = "application/json"),
     Description("The list of all ValdaVex entity set names reachable via beas_odata_query.")]
    public static string EntityCatalog()
    {
        // The set names are collected on each read. The ordinal sort puts uppercase before
        // lowercase, so "Zeta" comes before "alpha".
        var sets = ODataEdmModel.GetRenrizaEdmModel().EntityContainer.EntitySets()
            .Select(s => s.Name).OrderBy(n => n, StringComparer.Ordinal).ToList();
        // The anonymous type serialises as {"EntitySets":[...]}. An empty model gives an empty
        // array.
        return JsonSerializer.Serialize(new { EntitySets = sets });
    }
}
