using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PlanningPoolScenario;

/// <summary>
/// EF Core model for the planning pool scenario header (BEASWEB_PLANNING_POOL_SCENARIO).
/// One scenario is one what-if sequence of orders, with its computation settings.
/// </summary>
[Table("BEASWEB_PLANNING_POOL_SCENARIO")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Planning pool scenarios (a planner's what-if sequence, not ERP data)")]
[NoPermissionResource("Covered by the 'planning-pool' feature permission")]
internal class PlanningPoolScenarioDB
{
    /// <summary>GUID, assigned by the application.</summary>
    [Column("ID")]
    [StringLength(36)]
    public required string Id { get; set; }

    /// <summary>Display name of the scenario.</summary>
    [Column("NAME")]
    [StringLength(100)]
    public required string Name { get; set; }

    /// <summary>The user who owns the scenario.</summary>
    [Column("OWNERCODE")]
    [StringLength(50)]
    public required string OwnerCode { get; set; }

    /// <summary>PRIVATE (owner only) or SHARED (every user).</summary>
    [Column("VISIBILITY")]
    [StringLength(20)]
    public required string Visibility { get; set; }

    /// <summary>Finite-capacity rule code.</summary>
    [Column("RULECODE")]
    [StringLength(20)]
    public required string Rule { get; set; }

    /// <summary>"Y"/"N" — include Open orders too.</summary>
    [Column("INCLUDEUNCONF")]
    [StringLength(1)]
    public required string IncludeUnconfirmed { get; set; }

    /// <summary>
    /// Both timestamps are nullable, so rows written without them still load.
    /// </summary>
    [Column("CREATED")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("MODIFIED")]
    public DateTime? ModifiedTimestamp { get; set; }
}
