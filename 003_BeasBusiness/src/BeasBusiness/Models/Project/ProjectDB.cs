/*
 * Maps the OPRJ table as a read-only lookup entity keyed on PrjCode. It exposes validity dates,
 * the one-character Active and Locked flags, and U_beas columns that tie a project to a work order
 * document and line.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Project;

[PermissionResource("projects", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
[Table("OPRJ")]
[PrimaryKey(nameof(Code))]
internal class ProjectDB
{
  /// <summary>
  /// Code is nullable in C# yet it is the only key, so any row that is loaded or attached needs a
  /// value; its 20-character limit matches ProjectDto.Code.
  /// </summary>
  [Key]
  [Column("PrjCode")]
  [StringLength(20)]
  public string? Code { get; set; }

  [Column("PrjName")]
  [StringLength(100)]
  public string? Name { get; set; }

  [Column("Active")]
  [StringLength(1)]
  public string? Active { get; set; }

  [Column("Locked")]
  [StringLength(1)]
  public string? Locked { get; set; }

  [Column("ValidFrom")]
  public DateTime? ValidFrom { get; set; }

  [Column("ValidTo")]
  public DateTime? ValidTo { get; set; }

  [Column("U_beas_status")]
  [StringLength(20)]
  public string? Status { get; set; }

  [Column("U_beas_belnr_id")]
  public int? WorkOrderDocEntry { get; set; }

  [Column("U_beas_belpos_id")]
  public int? WorkOrderLineNumber { get; set; }
}
