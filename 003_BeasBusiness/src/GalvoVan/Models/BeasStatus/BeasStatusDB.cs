/*
 * Maps rows of the BEAS_PRJSTATUS table through Entity Framework Core, keyed by the pair of Type
 * and StatusId. The class is abstract, so only a derived class can be instantiated, and it
 * inherits every column mapping declared here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BeasStatus;

[Table("BEAS_PRJSTATUS")]
[PrimaryKey(nameof(Type), nameof(StatusId))]
internal abstract class BeasStatusDB
{
 /// <summary>
 /// Type holds at most one character and is the first half of the key, so the same StatusId may
 /// appear once for each Type.
 /// </summary>
 [Column("TYP")]
 [StringLength(1)]
 public string? Type { get; set; }

 [Column("STATUS_ID")]
 [StringLength(20)]
 public required string StatusId { get; set; }

 [Column("DESCRIPTION")]
 [StringLength(100)]
 public string? Description { get; set; }

 [Column("PERCENT_ID")]
 public int? PercentId { get; set; }

 [Column("Locked")]
 public int? Locked { get; set; }

 [Column("SortId")]
 public int? SortId { get; set; }

 [Column("SETLOCKED")]
 public int? SetLocked { get; set; }

 [Column("SETLOCKED_REASON")]
 [StringLength(200)]
 public string? SetLockedReason { get; set; }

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
