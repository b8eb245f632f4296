/*
 * Maps the BEAS_TIMEOPERATOR table of time operator types to an entity keyed by the TYP code,
 * which is read-only for permissions and audited as master data, plus a DTO that carries the same
 * code and name.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.TimeOperator;

// ─── Database model ───────────────────────────────────────────────────────────

/// <summary>Time operator type reference data (read-only master data).</summary>
[Table("BEAS_TIMEOPERATOR")]
[PrimaryKey(nameof(Code))]
[Auditable("TimeOperator", Category = "MasterData")]
[PermissionResource("time-operators", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
internal class TimeOperatorDB
{
    /// <summary>
    /// The key column holds at most 20 characters and must be set when an instance is created.
    /// </summary>
    [Key, Column("TYP"), StringLength(20)] public required string Code { get; set; }
    [Column("TYPNAME"), StringLength(100)] public string? Name { get; set; }
}

// ─── Proposal / DTO classes ───────────────────────────────────────────────────

public class TimeOperatorDto
{
    public required string Code { get; set; }
    public string? Name { get; set; }
}
