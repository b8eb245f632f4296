using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using BeasBusiness.Models.Item;

namespace BeasBusiness.Data
{
    /// <summary>Single source of truth for custom-field entity ↔ CLR type
    /// resolution. The CLR class is the entity name (or its alias) suffixed
    /// with "DB", looked up in the models assembly.</summary>
    public static class CustomFieldEntityRegistry
    {
        /// <summary>Separator between the segments of a row key.</summary>
        public const char RowKeySeparator = '|';

        /// <summary>Max segments a row key may carry.</summary>
        public const int MaxRowKeyParts = 4;

        /// <summary>
        /// Case-insensitive, so "operationcatalog" also maps to the Operation stem.
        /// </summary>
        private static readonly Dictionary<string, string> Aliases =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                // The OperationCatalog entity resolves to the OperationDB class.
                ["OperationCatalog"] = "Operation",
            };

        /// <summary>Static catalog of user-visible entities that custom fields
        /// can attach to: entity name, display name and icon name.</summary>
        public static readonly IReadOnlyList<(string Entity, string DisplayName, string Icon)> Catalog =
            new (string Entity, string DisplayName, string Icon)[]
            {
                ("Item",            "Items",              "product"),
                ("Resource",        "Resources",          "machine"),
                ("RawMaterial",     "Raw Materials",      "product"),
                ("MaterialGroup",   "Material Groups",    "group-2"),
                ("ItemMaterial",    "Item Materials (BOM)", "list"),
                ("ItemRouting",     "Item Operations",    "business-objects-experience"),
                ("WorkOrder",       "Work Orders",        "factory"),

                ("WorkOrderPosition", "WO Positions",               "list"),
                ("BillOfMaterialHeader", "Bill of Materials Header", "tree"),
                ("RoutingHeader",    "Routing Headers",             "workflow-tasks"),
                ("OperationCatalog", "Operation Catalogs",         "workflow-tasks"),
                ("QcInspectionPlan", "QC Inspection Plans",        "inspect"),

                ("ProductionTime", "Production Times", "timesheet"),
                ("AbsenceType", "Absence Types", "employee-rejections"),
                ("AttendanceReport", "Attendance Reports", "timesheet"),
                ("BatchCalculation", "Batch Calculations", "currency"),
                ("BusinessPartner", "Business Partners", "customer"),
                ("CalculationSchema", "Calculation Schemas", "sum"),
                ("DayTemplate", "Day Templates", "calendar"),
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
                ("ResourceGroup", "Resource Groups", "org-chart"),
                ("ResourceType", "Resource Types", "machine"),
                ("ScrapTable", "Scrap Tables", "table-view"),
                ("ShiftDefinition", "Shift Definitions", "time-account"),
                ("StatementCycle", "Statement Cycles", "loan"),
                ("WageType", "Wage Types", "money-bills"),
            };

        /// <summary>
        /// Also caches null results, so an unknown name scans the assembly only once; keys are
        /// case-sensitive to match the ordinal type-name lookup.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type?> Cache = new ConcurrentDictionary<string, Type?>(StringComparer.Ordinal);

        /// <summary>
        /// An entity counts as supported exactly when a matching "...DB" class exists, whether or
        /// not it appears in Catalog.
        /// </summary>
        public static bool IsSupported(string entityName)
        {
            return ResolveClrType(entityName) != null;
        }

        public static Type? ResolveClrType(string entityName)
        {
            // The factory may run more than once for the same name under concurrent calls; the
            // result is the same, so only extra scanning is lost.
            return Cache.GetOrAdd(entityName, name =>
            {
                // Example: "OperationCatalog" becomes stem "Operation", so the lookup is for a
                // class named "OperationDB".
                var stem = Aliases.TryGetValue(name, out var alias) ? alias : name;
                var assembly = typeof(ItemDB).Assembly;
                // Matches the simple type name with ordinal equality, so the stem's casing must
                // match the class name; the first match wins if two namespaces hold the same name.
                return assembly.GetTypes()
                    .FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.Name == $"{stem}DB");
            });
        }
    }
}
