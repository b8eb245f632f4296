/*
 * Maps BEAS_TIMETYPEGROUP, a lookup of time type groups keyed by GROUP_ID. It has no permission
 * resource of its own, falls under 'calculation-schemas', and is not audited.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.TimeTypeGroup;

[NoPermissionResource("Covered by 'calculation-schemas'")]
[NotAuditable("Read-only lookup here; cost element groups are maintained in the desktop")]
[Table("BEAS_TIMETYPEGROUP")]
[PrimaryKey(nameof(Code))]
internal class TimeTypeGroupDB
{
    [Key, Column("GROUP_ID"), StringLength(20)] public required string Code {get; set;}
    [Column ("DESCRIPTION"), StringLength(255)] public string? Description {get; set;}
}
