/*
 * Maps the BEAS_TIMETYPE lookup table, keyed by TIMETYPE_ID, under the read-only 'time-types'
 * permission resource, audited as TimeType master data. Each time type may name a group through
 * TIMETYPEGROUP_ID and carries two optional additional-cost percentages.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.TimeType;

[PermissionResource("time-types", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
[Auditable("TimeType", Category = "MasterData")]
[Table("BEAS_TIMETYPE")]
[PrimaryKey(nameof(Code))]
internal class TimeTypeDB
{
    [Key, Column("TIMETYPE_ID"), StringLength(20)] public required string Code {get; set;}
    [Column ("DESCRIPTION"), StringLength(255)] public string? Description {get; set;}
    [Column ("TIMETYPEGROUP_ID"), StringLength(20)] public string? GroupId {get; set;}
    [Column ("ADDITIONAL_COST_GK_PERCENT")] public decimal? AdditionalCostGkPercent {get; set;}
    [Column ("ADDITIONAL_COST_VK_PERCENT")] public decimal? AdditionalCostVkPercent {get; set;}
}
