/*
 * Exposes two MCP prompts that return instruction text naming this server's own tools in the order
 * to call them. The tool names inside the strings must match the registered tool names by hand.
 * Arguments are interpolated into the text unchanged.
 */
using System.ComponentModel;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp.Prompts;

[McpServerPromptType]
public sealed class BeasMcpPrompts
{
    /// <summary>
    /// In the raw string, indentation up to the closing quotes is removed from every line. The
    /// order number appears in both the heading and step 1.
    /// </summary>
    [McpServerPrompt(Name = "analyze_work_order"),
     Description("Guides a full analysis of one Beas work order: header, positions, operations and material lines, flagging delays and component shortages.")]
    public static string AnalyzeWorkOrder(
        [Description("The work order DocEntry to analyze.")] string workOrderDocEntry)
        => $"""
        Analyze Beas work order {workOrderDocEntry} and report its production readiness.

        Steps:
        1. Call work_orders_get with docEntry {workOrderDocEntry} for the header (item, customer, dates, status, closed).
        2. Call work_order_positions_list for its produced items and planned vs made quantities.
        3. Call work_order_routings_list for the routing operations and their resources.
        4. Call work_order_materials_list for component material lines and booked vs planned quantities.

        Then summarize: is the order on schedule (compare its delivery date with today), are any component quantities short, and which operation or resource is the likely bottleneck. Be concise and cite the numbers.
        """;

    [McpServerPrompt(Name = "production_status_overview"),
     Description("Guides a shop-floor status overview using the work-order KPI and status-breakdown tools.")]
    public static string ProductionStatusOverview(
        [Description("Optional customer card code to scope the overview to. Leave empty for all customers.")] string? customerId = null)
    {
        // A customer made only of whitespace counts as none. For example, "C100" gives "work
        // orders for customer C100".
        var scope = !string.IsNullOrWhiteSpace(customerId) ? $"work orders for customer {customerId}" : "all work orders";
        return $"""
        Give a production status overview for {scope}.

        Steps:
        1. Call work_orders_kpis{(!string.IsNullOrWhiteSpace(customerId) ? $" with customerId '{customerId}'" : "")} for open / closed / overdue-open counts.
        2. Call work_orders_by_status with closed=false to see how the open orders split between 'Open' (nothing booked yet) and 'In Work'.

        Then report the headline numbers, flag the overdue-open count as a risk if it is greater than zero, and name the status that holds the most open orders.
        """;
    }
}
