/*
 * Lists the entities that can carry user-defined fields and maps an entity name to the data class
 * behind it. ResolveClrType applies Aliases to get a name stem, then scans the assembly holding
 * ItemDB for a concrete class named after that stem plus "DB". Found classes and misses alike go
 * into a process-wide concurrent cache, so IsSupported costs one scan per distinct name.
 * ServiceLayerResourceFor is a separate case-insensitive table lookup and does not depend on the
 * type scan.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BeasBusiness.Models.Item;

namespace BeasBusiness.Data;

/// <summary>
/// Entities that carry user-defined fields.
///
/// <para>
/// One row per entity: entity, plural form of the entity, icon.
/// </para>
/// </summary>
public static class CustomFieldEntityRegistry
{
    /// <summary>
    /// The first column is the entity name passed to ResolveClrType. The other two columns are
    /// display text and an icon name, and the lookup does not use them. Being listed here does not
    /// make an entity supported: that needs a matching class to exist.
    /// </summary>
    public static readonly IReadOnlyList<(string ClrType, string PluralName, string Icon)> Catalog =
    [
        ("Item", "Items", "product"),
        ("Batch", "Batches", "product"),
        ("Serial", "Serial Numbers", "bar-code"),
        ("Resource", "Resources", "machine"),
        ("Tool", "Tools", "wrench"),
        ("RawMaterial", "Raw Materials", "product"),
        ("MaterialGroup", "Material Groups", "group-2"),
        ("ItemMaterial", "Item Materials (BOM)", "list"),
        ("ItemRouting", "Item Operations", "business-objects-experience"),
        ("WorkOrder", "Work Orders", "factory"),
        ("WorkOrderPosition", "WO Positions", "list"),
        ("BillOfMaterialHeader", "Bill of Materials Header", "tree"),
        ("RoutingHeader", "Routing Headers", "workflow-tasks"),
        ("OperationCatalog", "Operation Catalogs", "workflow-tasks"),
        ("QcInspectionPlan", "QC Inspection Plans", "inspect"),
        ("ProductionTime", "Production Times", "timesheet"),
        ("AbsenceType", "Absence Types", "employee-rejections"),
        ("AttendanceReport", "Attendance Reports", "timesheet"),
        ("BatchCalculation", "Batch Calculations", "currency"),
        ("PostCalculation", "Post-calculations", "sum"),
        ("BusinessPartner", "Business Partners", "customer"),
        ("Complaint", "Complaints", "warning"),
        ("ComplaintOrigin", "Complaint Origins", "warning"),
        ("ComplaintType", "Complaint Types", "warning"),
        ("CalculationSchema", "Calculation Schemas", "sum"),
        ("DayTemplate", "Day Templates", "calendar"),
        ("ExpirationDefinition", "Expiration Definitions", "appointment-2"),
        ("InterruptionReason", "Interruption Reasons", "pause"),
        ("MaintenanceStatus", "Maintenance Statuses", "wrench"),
        ("Manufacturer", "Manufacturers", "factory"),
        ("Milestone", "Milestones", "flag"),
        ("MrpScenario", "MRP Scenarios", "simulate"),
        ("OperationType", "Operation Types", "workflow-tasks"),
        ("PeriodRule", "Period Rules", "date-time"),
        ("Personnel", "Personnel", "employee"),
        ("PersonnelGroup", "Personnel Groups", "group"),
        ("Priority", "Priorities", "sort-descending"),
        ("ProductionType", "Production Types", "factory"),
        ("QcBlockageReason", "QC Blockage Reasons", "locked"),
        ("QcGroup", "QC Groups", "group-2"),
        ("QcTemplate", "QC Templates", "inspect"),
        ("QcValuation", "QC Valuations", "measure"),
        ("ReasonForScrap", "Reasons for Scrap", "delete"),
        ("RepairType", "Repair Types", "wrench"),
        ("ResourceGroup", "Resource Groups", "org-chart"),
        ("ResourceType", "Resource Types", "machine"),
        ("ScrapTable", "Scrap Tables", "table-view"),
        ("ShiftDefinition", "Shift Definitions", "time-account"),
        ("StatementCycle", "Statement Cycles", "loan"),
        ("WageType", "Wage Types", "money-bills"),
        ("Warehouse", "Warehouses", "shipping-status"),
    ];

    /// <summary>
    /// These are constants, so callers compile their values in, and changing either means
    /// rebuilding those callers.
    /// </summary>
    public const char RowKeySeparator = '|';
    public const int MaxRowKeyParts = 4;

    /// <summary>
    /// Entity names whose clr type name stem differs from the entity name.
    /// </summary>
    private static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
    {
        ["OperationCatalog"] = "Operation",
        ["Batch"] = "BatchNumber",
        ["Serial"] = "SerialNumber",
    };

    /// <summary>
    /// Misses are cached too, as null, so an unsupported name scans the assembly only once; names
    /// match case-sensitively, like the type-name lookup.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Type?> Cache = new(StringComparer.Ordinal);

    /// <summary>Whether the entity resolves to a clr type.</summary>
    public static bool IsSupported(string entityName) => ResolveClrType(entityName) != null;

    /// <summary>
    /// Under contention GetOrAdd may run the factory more than once, but only one result is kept.
    /// The cache key is ordinal, so "batch" resolves through the case-insensitive alias to
    /// BatchNumberDB. "item" has no alias, looks for "itemDB" and caches null, while "Item" finds
    /// ItemDB.
    /// </summary>
    public static Type? ResolveClrType(string entityName) => Cache.GetOrAdd(entityName, static name =>
    {
        // For example, "Batch" becomes the stem "BatchNumber" and the search is for BatchNumberDB,
        // while "Item" has no alias and the search is for ItemDB.
        var stem = Aliases.TryGetValue(name, out var aliased) ? aliased : name;
        // If several classes in different namespaces share the name, the first one in enumeration
        // order wins. When no class is found the result is null, and that null is cached too.
        return typeof(ItemDB).Assembly.GetTypes()
            .FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.Name == stem + "DB");
    });

    /// <summary>This entity's service-layer resource name, or 'null' when it has none.</summary>
    public static string? ServiceLayerResourceFor(string entityName) =>
        ServiceLayerResources.TryGetValue(entityName, out var resource) ? resource : null;

    /// <summary>
    /// Service-layer resource name for each entity that has one.
    /// </summary>
    private static readonly Dictionary<string, string> ServiceLayerResources = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Item"] = "Items",
        ["BusinessPartner"] = "BusinessPartners",
        ["Manufacturer"] = "Manufacturers",
        ["Batch"] = "BatchNumberDetails",
        ["Serial"] = "SerialNumberDetails",
    };
}
