using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Webhook;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcReference;

/// <summary>
/// Sample-assignment rule — <c>BEAS_QSVERWEIS</c>. Selects, per item, document type, business partner,
/// warehouse and validity window, the inspection plan and its attributes; its occurrence counters
/// (<c>QcCounterHeader</c>, <c>QcCounterMeasurement</c>) advance on every order the rule creates.
/// Reads and writes share one table.
///
/// <para>The key is <c>NR</c>.</para>
/// </summary>
[PermissionResource(
    "item-quality-control",
    Category = "Inventory",
    Module = "Items",
    Description = "Item Quality Control tab — Full Control creates, edits, deletes and orders the item's inspection plan assignments")]
[Table("BEAS_QSVERWEIS")]
[NotAuditable("QC order creation advances the QcCounterMeasurement / QcErrorMeasurement / QcCounterHeader / QcErrorHeader counters on every order it creates (unaudited, like the desktop); auditing the table would log each of them and, with a required change reason, stop QC order creation")]
[NoWebhookEvents("Every QC order creation updates the link's counters; an event per counter step would bury the rule edits")]
internal class QcReferenceDB
{
    /// <summary>The rule number <c>NR</c>.</summary>
    [Key]
    [Column("NR")]
    public int Number { get; set; }

    /// <summary>Reference into items — <c>string(50)</c>, required.</summary>
    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    /// <summary>Document type; <c>" "</c> means all document types; <c>string(1)</c>, required.</summary>
    [Column("TYP")]
    [StringLength(1)]
    public string? Type { get; set; }

    /// <summary>Reference into inspection plans — <c>string(50)</c>, required.</summary>
    [Column("QSAUFTRAG")]
    [StringLength(50)]
    public string? InspectionPlanId { get; set; }

    /// <summary>Free text, required.</summary>
    [Column("INFO")]
    public string? Info { get; set; }

    /// <summary>Free text — nullable.</summary>
    [Column("QcInfo")]
    public string? QcInfo { get; set; }

    /// <summary>Reference into evaluation rules — <c>string(50)</c>, nullable.</summary>
    [Column("RuleId")]
    [StringLength(50)]
    public string? RuleId { get; set; }

    /// <summary>Reference into business partners — <c>string(20)</c>, nullable.</summary>
    [Column("CardCode")]
    [StringLength(20)]
    public string? CardCode { get; set; }

    /// <summary>Reference into warehouses — <c>string(20)</c>, nullable.</summary>
    [Column("WhsCode")]
    [StringLength(20)]
    public string? WhsCode { get; set; }

    /// <summary>Free text, <c>string(20)</c> — nullable.</summary>
    [Column("Version")]
    [StringLength(20)]
    public string? Version { get; set; }

    /// <summary>Nullable; must not exceed <see cref="QuantityTo"/> (enforced by <c>QcReferenceDomain.Validate</c>).</summary>
    [Column("QUANTITY_FROM")]
    [Precision(19, 6)]
    public decimal? QuantityFrom { get; set; }

    /// <summary>Nullable.</summary>
    [Column("QUANTITY_TO")]
    [Precision(19, 6)]
    public decimal? QuantityTo { get; set; }

    /// <summary>Nullable; datetime.</summary>
    [Column("DATE_FROM")]
    public DateTime? DateFrom { get; set; }

    /// <summary>Nullable; datetime.</summary>
    [Column("DATE_TO")]
    public DateTime? DateTo { get; set; }

    /// <summary>Integer order of inspection series — nullable.</summary>
    [Column("SORT_ID")]
    public int? SortId { get; set; }

    /// <summary>Integer — nullable.</summary>
    [Column("Points")]
    public int? Points { get; set; }

    /// <summary>Occurrence counter — advanced when an inspection order is generated; not operator-entered.</summary>
    [Column("QcCounterMeasurement")]
    public int? QcCounterMeasurement { get; set; }

    /// <summary>Error occurrence counter — not operator-entered.</summary>
    [Column("QcErrorMeasurement")]
    public int? QcErrorMeasurement { get; set; }

    /// <summary>Integer flag — nullable.</summary>
    [Column("OnlyAllPoReceipt")]
    public int? OnlyAllPoReceipt { get; set; }

    /// <summary>Integer flag — nullable.</summary>
    [Column("AllwaysAfterError")]
    public int? AllwaysAfterError { get; set; }

    /// <summary>Occurrence counter — advanced when an inspection order is generated; not operator-entered.</summary>
    [Column("QcCounterHeader")]
    public int? QcCounterHeader { get; set; }

    /// <summary>Error occurrence counter — not operator-entered.</summary>
    [Column("QcErrorHeader")]
    public int? QcErrorHeader { get; set; }

    /// <summary>Free text, <c>string(50)</c> — nullable.</summary>
    [Column("BITMAP")]
    [StringLength(50)]
    public string? Bitmap { get; set; }

    /// <summary>Colour code rendered for the link's inspection order — nullable.</summary>
    [Column("COLORID")]
    public int? ColorId { get; set; }

    /// <summary>Free text, <c>string(30)</c>.</summary>
    [Column("UDF1")]
    [StringLength(30)]
    public string? UDF1 { get; set; }

    /// <summary>Free text, <c>string(30)</c>.</summary>
    [Column("UDF2")]
    [StringLength(30)]
    public string? UDF2 { get; set; }

    /// <summary>Free text, <c>string(30)</c>.</summary>
    [Column("UDF3")]
    [StringLength(30)]
    public string? UDF3 { get; set; }

    /// <summary>Free text, <c>string(30)</c>.</summary>
    [Column("UDF4")]
    [StringLength(30)]
    public string? UDF4 { get; set; }

    /// <summary>Audit trail — stamped server-side on create, never bound from a client value.</summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>Audit trail — stamped server-side on create, never bound from a client value.</summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    /// <summary>Audit trail — stamped server-side on every write, never bound from a client value.</summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>Audit trail — stamped server-side on every write, never bound from a client value.</summary>
    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
