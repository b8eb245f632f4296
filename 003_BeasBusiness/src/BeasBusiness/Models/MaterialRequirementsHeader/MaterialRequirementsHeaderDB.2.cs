/*
 * Header and line entities for a material requirements calculation, both excluded from auditing. A
 * header row carries the calculation date and a work-order count, and its lines share its
 * DocEntry, each told apart by LineNum within the composite key.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.MaterialRequirementsHeader;

[NoPermissionResource("Covered by 'material-requirements'")]
[NotAuditable("MRP-generated material requirements snapshot; replaced on each calculation")]
[Table("BEAS_MATERIAL_REQUIREMENTS_HEADER")]
[PrimaryKey(nameof(DocEntry))]
internal class MaterialRequirementsHeaderDB
{
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("CalculationDate")]
    public DateTime? CalculationDate { get; set; }

    [Column("NumWOWithMaterialRequirements")]
    public int? NumWOWithMaterialRequirements { get; set; }
}

[NoPermissionResource("Covered by 'material-requirements'")]
[NotAuditable("MRP-generated material requirements snapshot; replaced on each calculation")]
[Table("BEAS_MATERIAL_REQUIREMENTS_LINE")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
internal class MaterialRequirementsLineDB
{
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Key]
    [Column("LineNum")]
    public int LineNum { get; set; }

    /// <summary>
    /// ItemCode, ItemName, Unit and WhsCode are plain strings with no navigation to other entities
    /// in this model.
    /// </summary>
    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("ItemName")]
    [StringLength(255)]
    public string? ItemName { get; set; }

    /// <summary>
    /// Precision 19 with scale 6 allows 13 digits before the decimal point and 6 after, e.g.
    /// 1234567.123456.
    /// </summary>
    [Column("Balance")]
    [Precision(19, 6)]
    public decimal? Balance { get; set; }

    [Column("Unit")]
    [StringLength(20)]
    public string? Unit { get; set; }

    [Column("WhsCode")]
    [StringLength(20)]
    public string? WhsCode { get; set; }

    [Column("Version")]
    [StringLength(20)]
    public string? Version { get; set; }
}
