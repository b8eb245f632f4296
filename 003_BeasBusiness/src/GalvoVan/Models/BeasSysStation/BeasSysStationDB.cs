/*
 * Maps one BEAS_SYS_STATION row per StationId, holding the station's DI API user and password, its
 * computer name and its last login time. The entity is marked as not audited and has no permission
 * resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BeasSysStation;

[NotAuditable("Read-only here: the web only reads a station's stored DI API login to start a background MRP run; the desktop maintains the rows.")]
[NoPermissionResource("Internal: the station's DI API login for background runs, never exposed")]
[Table("BEAS_SYS_STATION")]
[PrimaryKey(nameof(StationId))]
internal class BeasSysStationDB
{
 [Key] [Column("STATION_ID")] [StringLength(100)] public required string StationId { get; set; }
 [Column("DIAPIUSER")] [StringLength(40)] public string? DiApiUser { get; set; }
 /// <summary>
 /// DiApiPassword allows up to 200 characters, while DiApiUser allows 40.
 /// </summary>
 [Column("DIAPIPWD")] [StringLength(200)] public string? DiApiPassword { get; set; }
 [Column("COMPUTERNAME")] [StringLength(100)] public string? ComputerName { get; set; }
 /// <summary>
 /// The Column attribute keeps this column's lowercase-first spelling, unlike the other columns.
 /// </summary>
 [Column("lastLogin")] public DateTime? LastLogin { get; set; }
}
