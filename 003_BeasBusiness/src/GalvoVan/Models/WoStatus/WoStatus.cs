/*
 * Defines the filter and row shapes for a work-order status grid. WoStatusGridQuery adds optional
 * narrowing fields to the shared GridQuery paging base. Each result row is a WoStatusGridRowDto,
 * which combines sales-order context, planned versus produced quantity, dates, and several
 * computed fields. SalesOrderLineLookupDto is a small projection for choosing a sales-order line.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Others.Shared;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WoStatus;

/// <summary>
/// Filter für <c>WoStatusGrid</c>.
/// </summary>
public class WoStatusGridQuery : GridQuery
{
    /// <summary>Nur Zeilen zu dieser Verkaufsauftragsnummer.</summary>
    public int? SoNumber { get; set; }

    /// <summary>Nur Zeilen einer bestimmten Verkaufsauftrags-Position.</summary>
    public int? SalesOrderLine { get; set; }

    /// <summary>Nur Zeilen dieses Debitors.</summary>
    public string CardCode { get; set; }

    /// <summary>Nur Arbeitsaufträge zu genau diesem Verkaufsauftrag (Primärschlüssel,
    /// nicht DocNum).</summary>
    public int? SoDocEntry { get; set; }

    public string BaseType { get; set; }

    /// <summary>Default <c>true</c>: nur offene Zeilen.</summary>
    public bool OnlyOpen { get; set; } = true;
}

/// <summary>
/// Columns without NotMapped can be read by Entity Framework; the NotMapped ones are ignored by it
/// and must be filled in after loading.
/// </summary>
public class WoStatusGridRowDto
{
    // ── Kontext ───────────────────────────────────────────────────────
    public int WoId { get; set; }
    public int WoPosId { get; set; }
    public int SoNumber { get; set; }
    public int? SalesOrderLine { get; set; }
    public string ItemCode { get; set; }
    public string ItemName { get; set; }
    public string CardCode { get; set; }
    public string CardName { get; set; }

    // ── Plan vs. Ist ──────────────────────────────────────────────────
    public decimal QuantityPlanned { get; set; }
    /// <summary>
    /// Compare QuantityMade with QuantityPlanned to get actual versus plan; both are in the unit
    /// named by Uom.
    /// </summary>
    public decimal QuantityMade { get; set; }
    public string Uom { get; set; }

    // ── Termin-Kaskade ────────────────────────────────────────────────
    public DateTime? PlanStartDate { get; set; }
    /// <summary>Liefertermin des Verkaufsauftrags.</summary>
    public DateTime? SoDeliveryDate { get; set; }
    /// <summary>Liefertermin des Arbeitsauftrags.</summary>
    public DateTime? WoDeliveryDate { get; set; }

    // ── Status ────────────────────────────────────────────────────────
    [NotMapped]
    public int WoStatus { get; set; }

    /// <summary>
    /// RiskTags, QuantitySummary and ProductionProgress start as an empty list, an empty string and
    /// a new object, so readers see no null unless a caller assigns one.
    /// </summary>
    [NotMapped]
    public List<string> RiskTags { get; set; } = new();

    [NotMapped]
    public string QuantitySummary { get; set; } = "";

    [NotMapped]
    public WorkOrderProgressDto ProductionProgress { get; set; } = new();

    // ── Zeilen-Flags ──────────────────────────────────────────────────
    public int IsClosed { get; set; }
    /// <summary>
    /// IsClosed and IsBlocked are int flags here, unlike the bool Closed and Locked on
    /// WorkOrderDto.
    /// </summary>
    public int IsBlocked { get; set; }
}

/// <summary>
/// Holds one sales-order line, with LineNum as the position within the order.
/// </summary>
public class SalesOrderLineLookupDto
{
    public int LineNum { get; set; }
    public string ItemCode { get; set; }
    public string ItemName { get; set; }
    public decimal Quantity { get; set; }
}
