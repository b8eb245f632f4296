/*
 * Maps the BEAS_TIMEOPERATOR lookup table, keyed by its TYP code of up to 20 characters, under the
 * read-only 'time-operators' permission resource. Changes to it are audited as TimeOperator master
 * data.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.TimeOperator;

[PermissionResource("time-operators", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
[Auditable("TimeOperator", Category = "MasterData")]
[Table("BEAS_TIMEOPERATOR")]
[PrimaryKey(nameof(Code))]
internal class TimeOperatorDB
{
    [Key, Column("TYP"), StringLength(20)] public required string Code {get; set;}
    [Column ("TYPNAME"), StringLength(100)] public string? Name {get; set;}
}
