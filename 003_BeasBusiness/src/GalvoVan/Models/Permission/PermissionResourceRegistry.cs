/*
 * Declares PermissionResourceAttribute and applies it to empty sealed marker classes, one per
 * resource key, each carrying catalog metadata: category, module, optional description, and the
 * ReadOnly and ExplicitGrantOnly flags. The marker classes have no members, so all their meaning
 * lives in the attribute and can only be read through reflection on these types. Keys are plain
 * strings, either grouped by a prefix such as admin., home., preferences. or terminal., or left
 * unprefixed. No two classes share a key, even where keys overlap, such as wo-reservation and
 * terminal.wo-reservation. Most entries set ReadOnly.
 */
using System;

namespace BeasBusiness.Models.Permission
{
    /// <summary>
    /// Marks a resource class as permission-governed and carries the catalog
    /// metadata.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class PermissionResourceAttribute : Attribute
    {
        /// <summary>
        /// Set only through the constructor, so it cannot change once the attribute is built; case
        /// and punctuation are kept exactly as written, e.g. "admin.udf-config".
        /// </summary>
        public string Resource { get; }
        /// <summary>
        /// Category and Module fall back to "Other", but every entry here sets both.
        /// admin.configuration uses Category "Administration" while the other admin.* entries use
        /// "Admin", so grouping by Category splits them.
        /// </summary>
        public string Category { get; init; } = "Other";
        public string Module { get; init; } = "Other";
        /// <summary>
        /// Stays null when omitted, as on most Analytics entries and on the read-only Production
        /// and Quality Orders entries.
        /// </summary>
        public string? Description { get; init; }

        /// <summary>
        /// Nothing in this file acts on ReadOnly. It is false on every entry whose Description
        /// names a Full Control action, and also on admin.users, admin.groups, admin.audit,
        /// admin.udf-config and admin.webhooks. ExplicitGrantOnly, declared below, is set on no
        /// entry here, so it is false for all of them.
        /// </summary>
        public bool ReadOnly { get; init; }

        /// <summary>ExplicitGrantOnly marks a resource that only an explicit grant opens.</summary>
        public bool ExplicitGrantOnly { get; init; }

        /// <summary>
        /// A null resource throws ArgumentNullException, while an empty or whitespace key is
        /// accepted unchanged.
        /// </summary>
        public PermissionResourceAttribute(string resource)
        {
            // This check runs before named arguments such as Category or Module are applied,
            // because init setters run after the constructor.
            Resource = resource ?? throw new ArgumentNullException(nameof(resource));
        }
    }

    /// <summary>
    /// Analytical dashboards — strictly read-only.
    /// </summary>
    [PermissionResource("cockpit", Category = "Analytics", Module = "Dashboards",
        ReadOnly = true)]
    public sealed class CockpitFeature { }

    /// <summary>
    /// This is a separate resource from terminal.inventory-history further down; the two keys
    /// differ only by the prefix.
    /// </summary>
    [PermissionResource("inventory-history", Category = "Analytics", Module = "Inventory",
        ReadOnly = true)]
    public sealed class InventoryHistoryFeature { }

    /// <summary>
    /// Module "Work Orders" is also used by the terminal.wo-* pages, but this key has no prefix and
    /// sits under Category "Analytics".
    /// </summary>
    [PermissionResource("wo-status", Category = "Analytics", Module = "Work Orders",
        ReadOnly = true)]
    public sealed class WoStatusFeature { }

    /// <summary>
    /// This is the only entry in Module "MRP".
    /// </summary>
    [PermissionResource("material-requirements", Category = "Analytics", Module = "MRP",
        ReadOnly = true)]
    public sealed class MaterialRequirementsFeature { }

    /// <summary>
    /// Shares Module "Inventory" with inventory-history, and Category "Analytics" keeps both apart
    /// from the terminal inventory pages in the same module.
    /// </summary>
    [PermissionResource("inventory-movements", Category = "Analytics", Module = "Inventory",
        ReadOnly = true)]
    public sealed class InventoryMovementsFeature { }

    /// <summary>
    /// Grouped with so-to-po under Module "Sales" and Category "Analytics".
    /// </summary>
    [PermissionResource("available-to-promise", Category = "Analytics", Module = "Sales",
        ReadOnly = true)]
    public sealed class AvailableToPromiseFeature { }

    /// <summary>
    /// Shares Module "Items" with product-cost and calculation, though calculation sits in Category
    /// "Master Data".
    /// </summary>
    [PermissionResource("item-structure", Category = "Analytics", Module = "Items",
        ReadOnly = true)]
    public sealed class ItemStructureFeature { }

    /// <summary>
    /// ReadOnly is set even though the Description mentions a recalculation preview; the flag and
    /// the text are independent values.
    /// </summary>
    [PermissionResource("product-cost", Category = "Analytics", Module = "Items",
        ReadOnly = true, Description = "Product cost of an item — cost breakdown and recalculation preview")]
    public sealed class ProductCostFeature { }

    /// <summary>
    /// Like most Analytics entries, it leaves Description null.
    /// </summary>
    [PermissionResource("so-to-po", Category = "Analytics", Module = "Sales",
        ReadOnly = true)]
    public sealed class SoToPoFeature { }

    /// <summary>
    /// This is the only entry in Module "Sessions".
    /// </summary>
    [PermissionResource("sessions", Category = "Analytics", Module = "Sessions",
        ReadOnly = true)]
    public sealed class SessionsFeature { }

    /// <summary>
    /// This is the only entry in Module "Monitoring"; admin.webhook-analytics is a separate
    /// read-only analytics key under Category "Admin".
    /// </summary>
    [PermissionResource("usage-analytics", Category = "Analytics", Module = "Monitoring",
        ReadOnly = true)]
    public sealed class UsageAnalyticsFeature { }

    /// <summary>
    /// This is the only entry with ReadOnly false outside Production, Admin and Administration, and
    /// Category "Master Data" appears nowhere else.
    /// </summary>
    [PermissionResource("calculation", Category = "Master Data", Module = "Items",
        Description = "Item cost calculation — Full Control runs a calculation")]
    public sealed class ItemCalculationFeature { }

    /// <summary>
    /// Production operational feature tabs — strictly read-only.
    /// </summary>
    [PermissionResource("work-order-positions", Category = "Production", Module = "Tracking",
        ReadOnly = true)]
    public sealed class WorkOrderPositionsFeature { }

    /// <summary>
    /// Read-only, like the other Module "Tracking" entries except time-receipts.
    /// </summary>
    [PermissionResource("active-work-order-times", Category = "Production", Module = "Tracking",
        ReadOnly = true)]
    public sealed class ActiveWorkOrderTimesFeature { }

    /// <summary>
    /// Has no Description; in Module "Tracking", only time-receipts carries one.
    /// </summary>
    [PermissionResource("transaction-details", Category = "Production", Module = "Tracking",
        ReadOnly = true)]
    public sealed class TransactionDetailsFeature { }

    /// <summary>
    /// ReadOnly stays false, matching a Description that names Full Control actions.
    /// terminal.wo-time-receipt is a separate, read-only key.
    /// </summary>
    [PermissionResource("time-receipts", Category = "Production", Module = "Tracking",
        Description = "Work order time receipts — Full Control books, changes and cancels")]
    public sealed class TimeReceiptsFeature { }

    /// <summary>
    /// Writable entry in Module "Operations"; terminal.wo-reservation is an independent, read-only
    /// key with a similar name.
    /// </summary>
    [PermissionResource("wo-reservation", Category = "Production", Module = "Operations",
        Description = "Work order material reservation — Full Control reserves and deletes")]
    public sealed class WoReservationFeature { }

    /// <summary>
    /// Quality order operational tabs — strictly read-only.
    /// </summary>
    [PermissionResource("qc-samples", Category = "Production", Module = "Quality Orders",
        ReadOnly = true)]
    public sealed class QcSamplesFeature { }

    /// <summary>
    /// Module "Quality Orders" is shared only with qc-samples, while the terminal quality pages use
    /// Module "Quality".
    /// </summary>
    [PermissionResource("qc-batches-to-verify", Category = "Production", Module = "Quality Orders",
        ReadOnly = true)]
    public sealed class QcBatchesToVerifyFeature { }

    /// <summary>
    /// Administration resources.
    /// </summary>
    [PermissionResource("admin.permissions", Category = "Admin", Module = "Security",
        Description = "Permission catalog — Full Control manages custom permissions")]
    public sealed class AdminPermissionsFeature { }

    /// <summary>
    /// ReadOnly is false here although the Description names no Full Control action, unlike
    /// admin.permissions.
    /// </summary>
    [PermissionResource("admin.users", Category = "Admin", Module = "Security",
        Description = "User permission administration")]
    public sealed class AdminUsersFeature { }

    /// <summary>
    /// Like admin.users, it leaves ReadOnly false; both sit in Module "Security" with
    /// admin.permissions.
    /// </summary>
    [PermissionResource("admin.groups", Category = "Admin", Module = "Security",
        Description = "Group permission administration")]
    public sealed class AdminGroupsFeature { }

    /// <summary>
    /// This is the only entry in Module "Auditing".
    /// </summary>
    [PermissionResource("admin.audit", Category = "Admin", Module = "Auditing",
        Description = "Audit administration")]
    public sealed class AdminAuditFeature { }

    /// <summary>
    /// Module "Customization" is also used by admin.configuration, but under Category
    /// "Administration" instead of "Admin".
    /// </summary>
    [PermissionResource("admin.udf-config", Category = "Admin", Module = "Customization",
        Description = "UDF configuration")]
    public sealed class AdminUdfConfigFeature { }

    /// <summary>
    /// Writable, while admin.webhook-analytics in the same Module "Integrations" is read-only.
    /// </summary>
    [PermissionResource("admin.webhooks", Category = "Admin", Module = "Integrations",
        Description = "Webhook subscriptions administration")]
    public sealed class AdminWebhooksFeature { }

    /// <summary>
    /// Read-only despite its admin. prefix, matching its dashboard Description.
    /// </summary>
    [PermissionResource("admin.webhook-analytics", Category = "Admin", Module = "Integrations",
        ReadOnly = true, Description = "Webhook analytics dashboard")]
    public sealed class AdminWebhookAnalyticsFeature { }

    /// <summary>
    /// Sits in Category "Admin" without the admin. prefix, so a match on the "admin." prefix would
    /// not find it.
    /// </summary>
    [PermissionResource("error-logs", Category = "Admin", Module = "Diagnostics",
        ReadOnly = true, Description = "Error log viewer")]
    public sealed class ErrorLogsFeature { }

    /// <summary>
    /// Home screen tiles — read-only.
    /// </summary>
    [PermissionResource("home.calendar", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home calendar tile")]
    public sealed class HomeCalendarTileFeature { }

    /// <summary>
    /// Every home.* tile shares Category "Home", Module "Tiles" and ReadOnly, so tiles differ only
    /// by key and Description.
    /// </summary>
    [PermissionResource("home.clock", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home clock tile")]
    public sealed class HomeClockTileFeature { }

    [PermissionResource("home.quick-actions", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home quick actions tile")]
    public sealed class HomeQuickActionsTileFeature { }

    /// <summary>
    /// Each tile has its own key, so tiles are catalogued one by one and no single key covers them
    /// all.
    /// </summary>
    [PermissionResource("home.recent-items", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home recent items tile")]
    public sealed class HomeRecentItemsTileFeature { }

    [PermissionResource("home.notifications", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home notifications tile")]
    public sealed class HomeNotificationsTileFeature { }

    /// <summary>
    /// Only the key string identifies the resource; the capitalisation in the Description has no
    /// effect on matching.
    /// </summary>
    [PermissionResource("home.beas-messages", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home Beas messages tile")]
    public sealed class HomeBeasMessagesTileFeature { }

    [PermissionResource("home.api-doc", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home API documentation tile")]
    public sealed class HomeApiDocTileFeature { }

    /// <summary>
    /// home.beas-manual and home.beas-legacy are separate keys with separate Descriptions.
    /// </summary>
    [PermissionResource("home.beas-manual", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home Beas help manual tile")]
    public sealed class HomeBeasManualTileFeature { }

    [PermissionResource("home.beas-legacy", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home Beas legacy documentation tile")]
    public sealed class HomeBeasLegacyTileFeature { }

    /// <summary>
    /// Unrelated to the terminal.wo-* keys despite the shared "wo" fragment; no prefix links them.
    /// </summary>
    [PermissionResource("home.wo-delivery", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home work-order delivery tile")]
    public sealed class HomeWoDeliveryTileFeature { }

    /// <summary>
    /// home.kpi-sparkline, home.production-efficiency and home.throughput are three distinct KPI
    /// tile keys.
    /// </summary>
    [PermissionResource("home.kpi-sparkline", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home KPI sparkline tile")]
    public sealed class HomeKpiSparklineTileFeature { }

    [PermissionResource("home.production-efficiency", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home production efficiency KPI tile")]
    public sealed class HomeProductionEfficiencyTileFeature { }

    [PermissionResource("home.throughput", Category = "Home", Module = "Tiles",
        ReadOnly = true, Description = "Home throughput KPI tile")]
    public sealed class HomeThroughputTileFeature { }

    /// <summary>
    /// User-menu actions — read-only.
    /// </summary>
    [PermissionResource("preferences.settings", Category = "Personalization", Module = "User Menu",
        ReadOnly = true, Description = "User settings dialog")]
    public sealed class PreferencesSettingsFeature { }

    /// <summary>
    /// Every preferences.* entry uses Category "Personalization" and Module "User Menu".
    /// </summary>
    [PermissionResource("preferences.theme", Category = "Personalization", Module = "User Menu",
        ReadOnly = true, Description = "Theme selector")]
    public sealed class PreferencesThemeFeature { }

    /// <summary>
    /// ReadOnly is set although the Description names an editing action, entering home edit mode.
    /// </summary>
    [PermissionResource("preferences.edit-home", Category = "Personalization", Module = "User Menu",
        ReadOnly = true, Description = "Edit home screen (enter home edit mode)")]
    public sealed class PreferencesEditHomeFeature { }

    /// <summary>
    /// Also ReadOnly despite describing a change to the sidebar menu.
    /// </summary>
    [PermissionResource("preferences.edit-menu", Category = "Personalization", Module = "User Menu",
        ReadOnly = true, Description = "Edit my menu (personalize the sidebar menu)")]
    public sealed class PreferencesEditMenuFeature { }

    /// <summary>
    /// Terminal pages — strictly read-only.
    /// </summary>
    [PermissionResource("terminal.main", Category = "Terminal", Module = "General",
        ReadOnly = true, Description = "Beas Terminal home")]
    public sealed class TerminalMainFeature { }

    /// <summary>
    /// Every terminal.* entry sets ReadOnly, including pages whose Description names a posting
    /// action such as a goods issue or stock transfer.
    /// </summary>
    [PermissionResource("terminal.logon-logoff", Category = "Terminal", Module = "Attendance",
        ReadOnly = true, Description = "Attendance monitoring and login/logout")]
    public sealed class TerminalLogonLogoffFeature { }

    [PermissionResource("terminal.inventory-counting", Category = "Terminal", Module = "Inventory",
        ReadOnly = true, Description = "Inventory counting list")]
    public sealed class TerminalInventoryCountingFeature { }

    /// <summary>
    /// A separate key from terminal.inventory-counting, so counting by item is catalogued as its
    /// own resource.
    /// </summary>
    [PermissionResource("terminal.inventory-counting-item", Category = "Terminal", Module = "Inventory",
        ReadOnly = true, Description = "Inventory counting by item")]
    public sealed class TerminalInventoryCountingItemFeature { }

    [PermissionResource("terminal.warehouse-stock", Category = "Terminal", Module = "Inventory",
        ReadOnly = true, Description = "Warehouse information and inventory")]
    public sealed class TerminalWarehouseStockFeature { }

    /// <summary>
    /// Distinct from the Analytics key inventory-history; only the prefix differs.
    /// </summary>
    [PermissionResource("terminal.inventory-history", Category = "Terminal", Module = "Inventory",
        ReadOnly = true, Description = "Display stock information on the selected item")]
    public sealed class TerminalInventoryHistoryFeature { }

    [PermissionResource("terminal.batch-serial-info", Category = "Terminal", Module = "Inventory",
        ReadOnly = true, Description = "Batch/serial information and inventory")]
    public sealed class TerminalBatchSerialInfoFeature { }

    /// <summary>
    /// Module "Picking" groups this page with the list, delivery, reservation and allocation pages
    /// below.
    /// </summary>
    [PermissionResource("terminal.picking-so", Category = "Terminal", Module = "Picking",
        ReadOnly = true, Description = "Pick and pack from a sales order")]
    public sealed class TerminalPickingSoFeature { }

    [PermissionResource("terminal.picking-list", Category = "Terminal", Module = "Picking",
        ReadOnly = true, Description = "Pick and pack from a SAP picking list")]
    public sealed class TerminalPickingListFeature { }

    [PermissionResource("terminal.pick-delivery", Category = "Terminal", Module = "Picking",
        ReadOnly = true, Description = "Create a delivery from a picking")]
    public sealed class TerminalPickDeliveryFeature { }

    [PermissionResource("terminal.reservation-list", Category = "Terminal", Module = "Picking",
        ReadOnly = true, Description = "Reservation list")]
    public sealed class TerminalReservationListFeature { }

    /// <summary>
    /// A read-only terminal key alongside the writable wo-reservation resource in Category
    /// "Production".
    /// </summary>
    [PermissionResource("terminal.wo-reservation", Category = "Terminal", Module = "Picking",
        ReadOnly = true, Description = "Work order material reservation")]
    public sealed class TerminalWoReservationFeature { }

    [PermissionResource("terminal.allocation", Category = "Terminal", Module = "Picking",
        ReadOnly = true, Description = "Allocation for a work order")]
    public sealed class TerminalAllocationFeature { }

    /// <summary>
    /// Module "Goods Movement" holds the transfer, receipt, issue and backflushing pages down to
    /// terminal.wo-backflushing.
    /// </summary>
    [PermissionResource("terminal.stock-transfer", Category = "Terminal", Module = "Goods Movement",
        ReadOnly = true, Description = "Stock transfer between warehouses")]
    public sealed class TerminalStockTransferFeature { }

    [PermissionResource("terminal.stock-transfer-request", Category = "Terminal", Module = "Goods Movement",
        ReadOnly = true, Description = "Stock transfer request between warehouses")]
    public sealed class TerminalStockTransferRequestFeature { }

    [PermissionResource("terminal.goods-receipt", Category = "Terminal", Module = "Goods Movement",
        ReadOnly = true, Description = "Manual goods receipt")]
    public sealed class TerminalGoodsReceiptFeature { }

    [PermissionResource("terminal.goods-issue", Category = "Terminal", Module = "Goods Movement",
        ReadOnly = true, Description = "Manual goods issue")]
    public sealed class TerminalGoodsIssueFeature { }

    /// <summary>
    /// terminal.goods-receipt-po and terminal.ext-grpo have Descriptions naming the same kind of
    /// receipt but are distinct keys in different modules.
    /// </summary>
    [PermissionResource("terminal.goods-receipt-po", Category = "Terminal", Module = "Goods Movement",
        ReadOnly = true, Description = "Goods receipt purchase order")]
    public sealed class TerminalGoodsReceiptPoFeature { }

    [PermissionResource("terminal.wo-goods-receipt", Category = "Terminal", Module = "Goods Movement",
        ReadOnly = true, Description = "Goods receipt from a work order")]
    public sealed class TerminalWoGoodsReceiptFeature { }

    [PermissionResource("terminal.wo-goods-issue", Category = "Terminal", Module = "Goods Movement",
        ReadOnly = true, Description = "Goods issue from a work order")]
    public sealed class TerminalWoGoodsIssueFeature { }

    [PermissionResource("terminal.wo-issue-sscc", Category = "Terminal", Module = "Goods Movement",
        ReadOnly = true, Description = "Work order issue using an SSCC barcode")]
    public sealed class TerminalWoIssueSsccFeature { }

    [PermissionResource("terminal.wo-backflushing", Category = "Terminal", Module = "Goods Movement",
        ReadOnly = true, Description = "Work order backflushing issue")]
    public sealed class TerminalWoBackflushingFeature { }

    [PermissionResource("terminal.wo-stop", Category = "Terminal", Module = "Work Orders",
        ReadOnly = true, Description = "Work order stop")]
    public sealed class TerminalWoStopFeature { }

    /// <summary>
    /// Separate from the writable Production resource time-receipts.
    /// </summary>
    [PermissionResource("terminal.wo-time-receipt", Category = "Terminal", Module = "Work Orders",
        ReadOnly = true, Description = "Work order time receipt")]
    public sealed class TerminalWoTimeReceiptFeature { }

    [PermissionResource("terminal.pool-report", Category = "Terminal", Module = "Work Orders",
        ReadOnly = true, Description = "Pool report")]
    public sealed class TerminalPoolReportFeature { }

    /// <summary>
    /// Starting and stopping an interruption are catalogued as two separate keys.
    /// </summary>
    [PermissionResource("terminal.interruption-stop", Category = "Terminal", Module = "Interruptions",
        ReadOnly = true, Description = "Stop an interruption for a resource or tool")]
    public sealed class TerminalInterruptionStopFeature { }

    [PermissionResource("terminal.interruption-start", Category = "Terminal", Module = "Interruptions",
        ReadOnly = true, Description = "Start an interruption for a resource or tool")]
    public sealed class TerminalInterruptionStartFeature { }

    /// <summary>
    /// Module "External" groups the three terminal.ext-* pages.
    /// </summary>
    [PermissionResource("terminal.ext-issue", Category = "Terminal", Module = "External",
        ReadOnly = true, Description = "External: issue provision")]
    public sealed class TerminalExtIssueFeature { }

    [PermissionResource("terminal.ext-grpo", Category = "Terminal", Module = "External",
        ReadOnly = true, Description = "External: goods receipt purchase order")]
    public sealed class TerminalExtGrpoFeature { }

    [PermissionResource("terminal.ext-deliver", Category = "Terminal", Module = "External",
        ReadOnly = true, Description = "External: deliver provisions")]
    public sealed class TerminalExtDeliverFeature { }

    /// <summary>
    /// Module "Quality" here differs from "Quality Orders" used by the Production qc-* entries.
    /// </summary>
    [PermissionResource("terminal.qc-transfer", Category = "Terminal", Module = "Quality",
        ReadOnly = true, Description = "Quality control transfer")]
    public sealed class TerminalQcTransferFeature { }

    [PermissionResource("terminal.qc-test", Category = "Terminal", Module = "Quality",
        ReadOnly = true, Description = "Quality control by test")]
    public sealed class TerminalQcTestFeature { }

    /// <summary>
    /// terminal.qc-sample and the Production key qc-samples are separate resources.
    /// </summary>
    [PermissionResource("terminal.qc-sample", Category = "Terminal", Module = "Quality",
        ReadOnly = true, Description = "Quality control by sample")]
    public sealed class TerminalQcSampleFeature { }

/// <summary>
/// General Settings; Full Control saves company-wide settings.
/// </summary>
[PermissionResource("admin.configuration", Category = "Administration", Module = "Customization", Description = "General Settings — Full Control saves company-wide settings")]
public sealed class AdminConfigurationFeature { }
}
