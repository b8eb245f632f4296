/*
 * Maps table BEAS_PERSGRP to an EF Core entity keyed by the 20-character PersonnelGroup code, with
 * a description, two decimal figures and audit columns. Unlike the personnel entities beside it,
 * it declares its own permission resource, personnel-groups, in the Master Data category.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.PersonnelGroup;

[PermissionResource("personnel-groups", Category = "Master Data", Module = "Attendance")]
[Auditable("PersonnelGroup", Category = "Attendance")]
[Table("BEAS_PERSGRP")]
internal class PersonnelGroupDB
{
    [Key]
    [Column("PERSGRP_ID")]
    [StringLength(20)]
    public string PersonnelGroup { get; set; } = null!;

    [Column("BEZEICHNUNG")]
    [StringLength(100)]
    public string? Description { get; set; }

    /// <summary>
    /// Neither decimal here carries a Precision attribute.
    /// </summary>
    [Column("ANZMASCHPERS")]
    public decimal? MachinePersonCount { get; set; }

    [Column("SOLLKAPSTDTAG")]
    public decimal? PlannedCapacityPerDay { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
