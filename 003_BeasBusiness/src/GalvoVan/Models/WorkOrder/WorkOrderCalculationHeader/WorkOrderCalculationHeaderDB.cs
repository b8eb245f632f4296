/*
 * Maps two calculation-header tables for Entity Framework Core. WorkOrderCalculationHeaderDB holds
 * one row of planned and actual quantities, times and cost totals per work-order position and
 * calculation, with most cost figures split into a marginal and a full variant, and it is marked
 * as not audited. PostCalcHeaderDB is a small audited entity keyed by a single calculation header
 * id, the same kind of value the first class reads from CALC_HEADER_ID. The two classes share no
 * state and call nothing; they meet only through that id.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;

/// <summary>
/// Read-only projection of <c>BEAS_FTPOS_SCHEMA_HEADER</c> — the calculation schema header table.
/// </summary>
[NotAuditable("Read-only projection of BEAS_FTPOS_SCHEMA_HEADER — PostCalcSchemaHeaderDB owns the keyed mapping")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class WorkOrderCalculationHeaderDB
{
    /// <summary>
    /// No key or table attribute is declared on this class, and none of its property names fits EF
    /// Core's Id naming convention. BELNR_ID, BELPOS_ID, CALC_HEADER_ID and CALCNR_ID are four of
    /// the five columns that WorkOrderCalculationSchemaDB uses as its composite key.
    /// </summary>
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

    /// <summary>
    /// One-character code held as a nullable string; StringLength(1) limits it to one character
    /// when validation runs.
    /// </summary>
    [Column("CALTYP_ID")]
    [StringLength(1)]
    public string? CalcTypeId { get; set; }

    [Column("CALCDATE")]
    public DateTime? CalcDate { get; set; }

    [Column("INFO")]
    [StringLength(100)]
    public string? Info { get; set; }

    /// <summary>
    /// ValuationFrom and ValuationTo below are both nullable, so either end of the valuation period
    /// may be absent.
    /// </summary>
    [Column("GALSALOR_BEWERTUNG")]
    [StringLength(20)]
    public string? Valuation { get; set; }

    /// <summary>
    /// EF Core uses this mixed-case column name exactly as written, unlike the upper-case names
    /// around it.
    /// </summary>
    [Column("ValuationTyp")]
    [StringLength(1)]
    public string? ValuationType { get; set; }

    [Column("BEWERTUNG_VON")]
    public DateTime? ValuationFrom { get; set; }

    [Column("BEWERTUNG_BIS")]
    public DateTime? ValuationTo { get; set; }

    /// <summary>
    /// SOLL and IST pairs hold planned and actual values. Precision(19, 6) allows 19 digits with 6
    /// after the point, so the largest magnitude is 9999999999999.999999 and a seventh decimal, as
    /// in 0.1234567, cannot be kept.
    /// </summary>
    [Column("MENGE_SOLL")]
    [Precision(19, 6)]
    public decimal? PlannedQuantity { get; set; }

    [Column("MENGE_IST")]
    [Precision(19, 6)]
    public decimal? ActualQuantity { get; set; }

    [Column("MIN_SOLL")]
    [Precision(19, 6)]
    public decimal? PlannedTimeMinutes { get; set; }

    [Column("MIN_IST")]
    [Precision(19, 6)]
    public decimal? ActualTimeMinutes { get; set; }

    [Column("AUFLAUF")]
    [StringLength(1)]
    public string? Overhead { get; set; }

    /// <summary>
    /// RECEIPT_QUANTITY and RECEIPTQUANTITY are two distinct columns that differ only by the
    /// underscore, mapped to ReceiptQuantity and NewReceiptQuantity; swapping them would read the
    /// wrong figure.
    /// </summary>
    [Column("RECEIPT_QUANTITY")]
    [Precision(19, 6)]
    public decimal? ReceiptQuantity { get; set; }

    [Column("RECEIPTQUANTITY")]
    [Precision(19, 6)]
    public decimal? NewReceiptQuantity { get; set; }

    [Column("PASTRECEIPTQUANTITY")]
    [Precision(19, 6)]
    public decimal? PastReceiptQuantity { get; set; }

    /// <summary>
    /// Nullable int rather than bool, so null, 0 and any other value must be handled separately.
    /// </summary>
    [Column("CLOSECALCULATION")]
    public int? CloseCalculation { get; set; }

    [Column("STRUKTURINFO")]
    [StringLength(255)]
    public string? StructureInfo { get; set; }

    [Column("CostRate")]
    [StringLength(20)]
    public string? CostRate { get; set; }

    /// <summary>
    /// Each cost block from here has four columns: GK and VK give the marginal and full figure,
    /// SOLL and IST the planned and actual one. For example, MATERIAL_GK_SOLL is planned marginal
    /// material cost.
    /// </summary>
    [Column("MATERIAL_GK_SOLL")]
    [Precision(19, 6)]
    public decimal? MaterialPlannedMarginal { get; set; }

    [Column("MATERIAL_VK_SOLL")]
    [Precision(19, 6)]
    public decimal? MaterialPlannedFull { get; set; }

    [Column("MATERIAL_GK_IST")]
    [Precision(19, 6)]
    public decimal? MaterialActualMarginal { get; set; }

    [Column("MATERIAL_VK_IST")]
    [Precision(19, 6)]
    public decimal? MaterialActualFull { get; set; }

    [Column("MATERIALZUSCHLAG_GK_SOLL")]
    [Precision(19, 6)]
    public decimal? MaterialSurchargePlannedMarginal { get; set; }

    [Column("MATERIALZUSCHLAG_VK_SOLL")]
    [Precision(19, 6)]
    public decimal? MaterialSurchargePlannedFull { get; set; }

    [Column("MATERIALZUSCHLAG_GK_IST")]
    [Precision(19, 6)]
    public decimal? MaterialSurchargeActualMarginal { get; set; }

    [Column("MATERIALZUSCHLAG_VK_IST")]
    [Precision(19, 6)]
    public decimal? MaterialSurchargeActualFull { get; set; }

    [Column("FAG_GK_SOLL")]
    [Precision(19, 6)]
    public decimal? ExternalOperationPlannedMarginal { get; set; }

    [Column("FAG_VK_SOLL")]
    [Precision(19, 6)]
    public decimal? ExternalOperationPlannedFull { get; set; }

    [Column("FAG_GK_IST")]
    [Precision(19, 6)]
    public decimal? ExternalOperationActualMarginal { get; set; }

    [Column("FAG_VK_IST")]
    [Precision(19, 6)]
    public decimal? ExternalOperationActualFull { get; set; }

    [Column("FERTIGUNG_GK_SOLL")]
    [Precision(19, 6)]
    public decimal? ProductionPlannedMarginal { get; set; }

    [Column("FERTIGUNG_VK_SOLL")]
    [Precision(19, 6)]
    public decimal? ProductionPlannedFull { get; set; }

    [Column("FERTIGUNG_GK_IST")]
    [Precision(19, 6)]
    public decimal? ProductionActualMarginal { get; set; }

    [Column("FERTIGUNG_VK_IST")]
    [Precision(19, 6)]
    public decimal? ProductionActualFull { get; set; }

    [Column("FERTIGUNG_ZUSCHLAG_GK_SOLL")]
    [Precision(19, 6)]
    public decimal? ProductionSurchargePlannedMarginal { get; set; }

    [Column("FERTIGUNG_ZUSCHLAG_VK_SOLL")]
    [Precision(19, 6)]
    public decimal? ProductionSurchargePlannedFull { get; set; }

    [Column("FERTIGUNG_ZUSCHLAG_GK_IST")]
    [Precision(19, 6)]
    public decimal? ProductionSurchargeActualMarginal { get; set; }

    [Column("FERTIGUNG_ZUSCHLAG_VK_IST")]
    [Precision(19, 6)]
    public decimal? ProductionSurchargeActualFull { get; set; }

    [Column("HERSTELLUNG_GK_SOLL")]
    [Precision(19, 6)]
    public decimal? ManufacturingPlannedMarginal { get; set; }

    [Column("HERSTELLUNG_VK_SOLL")]
    [Precision(19, 6)]
    public decimal? ManufacturingPlannedFull { get; set; }

    [Column("HERSTELLUNG_GK_IST")]
    [Precision(19, 6)]
    public decimal? ManufacturingActualMarginal { get; set; }

    [Column("HERSTELLUNG_VK_IST")]
    [Precision(19, 6)]
    public decimal? ManufacturingActualFull { get; set; }

    [Column("SELBSTKOSTEN_GK_SOLL")]
    [Precision(19, 6)]
    public decimal? CostOfSalesPlannedMarginal { get; set; }

    [Column("SELBSTKOSTEN_VK_SOLL")]
    [Precision(19, 6)]
    public decimal? CostOfSalesPlannedFull { get; set; }

    [Column("SELBSTKOSTEN_GK_IST")]
    [Precision(19, 6)]
    public decimal? CostOfSalesActualMarginal { get; set; }

    [Column("SELBSTKOSTEN_VK_IST")]
    [Precision(19, 6)]
    public decimal? CostOfSalesActualFull { get; set; }

    /// <summary>
    /// Material costs have only marginal columns, MK_SOLL for planned and bare MK for actual, with
    /// no full-cost counterpart, unlike the FK columns that follow.
    /// </summary>
    [Column("MK_SOLL")]
    [Precision(19, 6)]
    public decimal? MaterialCostsPlannedMarginal { get; set; }

    [Column("MK")]
    [Precision(19, 6)]
    public decimal? MaterialCostsActualMarginal { get; set; }

    /// <summary>
    /// Actual FK columns drop the _SOLL suffix: FKGK_SOLL is planned marginal, FKGK is actual
    /// marginal.
    /// </summary>
    [Column("FKGK_SOLL")]
    [Precision(19, 6)]
    public decimal? ProductionCostsPlannedMarginal { get; set; }

    [Column("FKVK_SOLL")]
    [Precision(19, 6)]
    public decimal? ProductionCostsPlannedFull { get; set; }

    [Column("FKGK")]
    [Precision(19, 6)]
    public decimal? ProductionCostsActualMarginal { get; set; }

    [Column("FKVK")]
    [Precision(19, 6)]
    public decimal? ProductionCostsActualFull { get; set; }

    [Column("NETTO_GK_SOLL")]
    [Precision(19, 6)]
    public decimal? NetPlannedMarginal { get; set; }

    [Column("NETTO_VK_SOLL")]
    [Precision(19, 6)]
    public decimal? NetPlannedFull { get; set; }

    [Column("NETTO_GK_IST")]
    [Precision(19, 6)]
    public decimal? NetActualMarginal { get; set; }

    [Column("NETTO_VK_IST")]
    [Precision(19, 6)]
    public decimal? NetActualFull { get; set; }

    [Column("BRUTTO_GK_SOLL")]
    [Precision(19, 6)]
    public decimal? GrossPlannedMarginal { get; set; }

    [Column("BRUTTO_VK_SOLL")]
    [Precision(19, 6)]
    public decimal? GrossPlannedFull { get; set; }

    [Column("BRUTTO_GK_IST")]
    [Precision(19, 6)]
    public decimal? GrossActualMarginal { get; set; }

    [Column("BRUTTO_VK_IST")]
    [Precision(19, 6)]
    public decimal? GrossActualFull { get; set; }
}

/// <summary>
/// Unlike the class above, this entity names its own table and key and is audited under the
/// "Calculation" category.
/// </summary>
[Table("BEAS_POSTCALC_HEADER")]
[Auditable("PostCalcHeader", Category = "Calculation")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class PostCalcHeaderDB
{
	/// <summary>
	/// A single int key, which EF Core by convention treats as generated by the database on insert
	/// unless configured otherwise.
	/// </summary>
	[Key]
	[Column("CALC_HEADER_ID")]
	public int CalcHeaderId { get; set; }

	/// <summary>
	/// Nullable and up to 100 characters, so a header row can exist without a description id.
	/// </summary>
	[Column("DESCRIPTION_ID")]
	[StringLength(100)]
	public string? DescriptionId { get; set; }
}
