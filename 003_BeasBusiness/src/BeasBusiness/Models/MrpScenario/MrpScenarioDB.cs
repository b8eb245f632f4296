/*
 * Maps the BEAS_MRP_PLANUNG table to an EF Core entity, with one header row per MRP planning
 * scenario keyed by the integer NR column. It holds the description, branch, display hints, item
 * and order range, time window, three rights strings, one-character switches, and calculation
 * status and counts. It is tagged with the mrp-scenarios permission resource and excluded from
 * auditing; MrpScenarioDto carries the same fields outward.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.MrpScenario;

/// <summary>
/// [Table] binds the entity to that exact table name whatever the class is called, and [PrimaryKey]
/// agrees with the [Key] on Id.
/// </summary>
[Table("BEAS_MRP_PLANUNG")]
[PrimaryKey(nameof(Id))]
[PermissionResource("mrp-scenarios", Module = "Planning", Category = "Material Management")]
[NotAuditable("MRP planning scenarios are user-managed configuration but the result rows are rewritten on every MRP run; the header is treated as transient planning state, not audited master data")]
internal class MrpScenarioDB
{
    [Key]
    [Column("NR")]
    public int Id { get; set; }

    [Column("BEZEICHNUNG")]
    [StringLength(80)]
    public string? Description { get; set; }

    [Column("BPLId")]
    public int? BranchId { get; set; }

    [Column("BPLName")]
    [StringLength(100)]
    public string? BranchName { get; set; }

    [Column("BITMAPNAME")]
    [StringLength(50)]
    public string? BitmapName { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    [Column("SortId")]
    public int? SortId { get; set; }

    [Column("STATUSINFO")]
    [StringLength(50)]
    public string? CalculationStatus { get; set; }

    /// <summary>
    /// This is a one-character string here but a bool in MrpScenarioDto, so mapping must decide
    /// which character means true and what null becomes. AKTIV_RESOURCE is handled the same way,
    /// while CALC_EXEC stays a string in both.
    /// </summary>
    [Column("BERECHNENSCHALTER")]
    [StringLength(1)]
    public string? CalculateSwitch { get; set; }

    [Column("LETZTEBERECHNUNG")]
    public DateTime? LastCalculation { get; set; }

    [Column("ITEMCODE_VON")]
    [StringLength(50)]
    public string? ItemFrom { get; set; }

    [Column("ITEMCODE_BIS")]
    [StringLength(50)]
    public string? ItemTo { get; set; }

    [Column("AUFTRAG")]
    [StringLength(50)]
    public string? Order { get; set; }

    [Column("TimeStartMRP")]
    public DateTime? StartDate { get; set; }

    [Column("TimeEndMRP")]
    public DateTime? EndDate { get; set; }

    [Column("RIGHTS_EDIT")]
    [StringLength(255)]
    public string? RightsEdit { get; set; }

    [Column("RIGHTS_VIEW")]
    [StringLength(255)]
    public string? RightsView { get; set; }

    [Column("RIGHTS_CALCULATE")]
    [StringLength(255)]
    public string? RightsCalculate { get; set; }

    [Column("AKTIV_RESOURCE")]
    [StringLength(1)]
    public string? ResourceScheduling { get; set; }

    [Column("CALC_EXEC")]
    [StringLength(1)]
    public string? AutomaticCalculation { get; set; }

    [Column("CountMultiLevel")]
    public int? QuantityMultiLevel { get; set; }

    [Column("TimeCalcMultiLevel")]
    public int? TimeMultiLevel { get; set; }

    /// <summary>
    /// This is nullable here but a plain int in MrpScenarioDto, so a null count needs a value such
    /// as 0 on that side.
    /// </summary>
    [Column("CountDetail")]
    public int? TotalLines { get; set; }
}
