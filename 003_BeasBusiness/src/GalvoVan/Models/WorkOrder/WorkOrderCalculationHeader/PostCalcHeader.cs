/*
 * Read-only mapping of calculation header rows for a work order line. A row holds document, line,
 * calculation run and schema-line ids, the schema and calculation type, valuation settings with a
 * date window, planned and actual quantities and minutes, receipt quantities and a close flag.
 * Several columns differ in unit or type from WorkOrderCalculationHeaderDto, so mapping code has
 * to convert them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.BeasShared.Id;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;

/// <summary>
/// Read-only projection of BEAS_FTPOS_SCHEMA_HEADER.
/// </summary>
[NotAuditable("Read-only projection of BEAS_FTPOS_SCHEMA_HEADER — PostCalcSchemaHeaderDB owns the keyed mapping")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class WorkOrderCalculationHeaderDB
{
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }
    [Column("CALC_HEADER_ID")]
    public int CalcHeaderId { get; set; }
    [Column("CALCNR_ID")]
    public int CalcNrId { get; set; }
    [Column("SCHEMA_ID")]
    [StringLength(20)]
    public string? SchemaId { get; set; }
    [Column("CALTYP_ID")]
    [StringLength(1)]
    public string? CalcTypeId { get; set; }
    [Column("CALCDATE")]
    public DateTime? CalcDate { get; set; }
    [Column("INFO")]
    [StringLength(100)]
    public string? Info { get; set; }
    [Column("GALSALOR_BEWERTUNG")]
    [StringLength(20)]
    public string? Valuation { get; set; }
    [Column("ValuationTyp")]
    [StringLength(1)]
    public string? ValuationType { get; set; }
    [Column("BEWERTUNG_VON")]
    public DateTime? ValuationFrom { get; set; }
    [Column("BEWERTUNG_BIS")]
    public DateTime? ValuationTo { get; set; }

    [Column("MENGE_SOLL")]
    [Precision(19, 6)]
    public decimal? PlannedQuantity { get; set; }
    [Column("MENGE_IST")]
    [Precision(19, 6)]
    public decimal? ActualQuantity { get; set; }
    /// <summary>
    /// Stored in minutes while the DTO exposes hours, so 90 minutes here becomes 1.5 there.
    /// </summary>
    [Column("MIN_SOLL")]
    [Precision(19, 6)]
    public decimal? PlannedTimeMinutes { get; set; }
    [Column("MIN_IST")]
    [Precision(19, 6)]
    public decimal? ActualTimeMinutes { get; set; }

    /// <summary>
    /// A one-character code here but a bool in the DTO, so mapping has to turn the character into a
    /// flag.
    /// </summary>
    [Column("AUFLAUF")]
    [StringLength(1)]
    public string? Overhead { get; set; }
    [Column("RECEIPT_QUANTITY")]
    [Precision(19, 6)]
    public decimal? ReceiptQuantity { get; set; }
    /// <summary>
    /// RECEIPTQUANTITY differs from the RECEIPT_QUANTITY column above only by the underscore;
    /// swapping the Column names would silently exchange the two values.
    /// </summary>
    [Column("RECEIPTQUANTITY")]
    [Precision(19, 6)]
    public decimal? NewReceiptQuantity { get; set; }
    [Column("PASTRECEIPTQUANTITY")]
    [Precision(19, 6)]
    public decimal? PastReceiptQuantity { get; set; }
    [Column("CLOSECALCULATION")]
    public int? CloseCalculation { get; set; }
}
