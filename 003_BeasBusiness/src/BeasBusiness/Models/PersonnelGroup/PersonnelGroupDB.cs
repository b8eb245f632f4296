/*
 * Entity mapping for table BEAS_PERSGRP. Its rows are audited as PersonnelGroup in the Attendance
 * category and sit under the "personnel-groups" permission resource in Attendance / Master Data.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Models.PersonnelGroup;

[Permission.PermissionResource("personnel-groups", Category = "Attendance", Module = "Master Data")]
[Table("BEAS_PERSGRP")]
[Auditable("PersonnelGroup", Category = "Attendance")]
internal class PersonnelGroupDB
{
    /// <summary>
    /// The primary key has a 20-character column limit, the same limit that
    /// PersonnelGroupDomain.Validate enforces.
    /// </summary>
    [Key]
    [Column("PERSGRP_ID")]
    [StringLength(20)]
    public string? PersonnelGroup { get; set; }

    [Column("BEZEICHNUNG")]
    [StringLength(100)]
    public string? Description { get; set; }

    [Column("ANZMASCHPERS")]
    public decimal? MachinePersonCount { get; set; }

    [Column("SOLLKAPSTDTAG")]
    public decimal? PlannedCapacityPerDay { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>
    /// The created and modified user columns each allow up to 25 characters. Nothing in this class
    /// fills them or the timestamps.
    /// </summary>
    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
