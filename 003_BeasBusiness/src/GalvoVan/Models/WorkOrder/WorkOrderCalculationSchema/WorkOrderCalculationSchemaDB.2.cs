/*
 * Keyed, audited mapping of BEAS_FTPOS_SCHEMA calculation-schema lines. Each row is identified by
 * document, line, calculation run and schema-line id, the same four ids
 * WorkOrderCalculationHeaderDB carries. It holds sort order, description, planned and actual
 * marginal and full costs, an actual fixed amount and a colour value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema;

/// <summary>
/// PrimaryKey sets the composite key order as document, line, run, schema line, and all four parts
/// are needed to address one row.
/// </summary>
[Table("BEAS_FTPOS_SCHEMA")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(CalcNrId), nameof(CalcHeaderId))]
[Auditable("WorkOrderCalculationSchema", Category = "Production")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class WorkOrderCalculationSchemaDB
{
    [Key]
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }
    [Key]
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }

    [Key]
    [Column("CALCNR_ID")]
    public int CalcNrId { get; set; }
    [Key]
    [Column("CALC_HEADER_ID")]
    public int CalcHeaderId { get; set; }

    [Column("SORTIERUNG")]
    public int? SortOrder { get; set; }
    [Column("BEZEICHNUNG")]
    [StringLength(255)]
    public string? Description { get; set; }

    [Column("GK_IST")]
    [Precision(19, 6)]
    public decimal? ActualMargCosts { get; set; }
    /// <summary>
    /// Only the actual fixed amount has a column; WorkOrderCalculationSchemaDto also has
    /// PlannedFix, which this class cannot supply.
    /// </summary>
    [Column("JOURNALSUM_FIX")]
    [Precision(19, 6)]
    public decimal? ActualFix { get; set; }
    [Column("VK_IST")]
    [Precision(19, 6)]
    public decimal? ActualFullCosts { get; set; }
    [Column("GK_SOLL")]
    [Precision(19, 6)]
    public decimal? PlannedMargCosts { get; set; }
    [Column("VK_SOLL")]
    [Precision(19, 6)]
    public decimal? PlannedFullCosts { get; set; }

    [Column("FARBE")]
    public int? ColorValue { get; set; }
}
