using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.PlanningPoolScenario;

/// <summary>
/// EF Core model for one sequenced order of a planning pool scenario
/// (BEASWEB_PLANNING_POOL_SCENARIO_LINE).
/// </summary>
[Table("BEASWEB_PLANNING_POOL_SCENARIO_LINE")]
[PrimaryKey(nameof(ScenarioId), nameof(LineNumber))]
[NotAuditable("Planning pool scenario sequence lines")]
[NoPermissionResource("Covered by the 'planning-pool' feature permission")]
internal class PlanningPoolScenarioLineDB
{
    /// <summary>
    /// Holds the scenario's 36-character GUID Id and, together with LineNumber, forms the composite
    /// key.
    /// </summary>
    [Column("SCENARIOID")]
    [StringLength(36)]
    public required string ScenarioId { get; set; }

    /// <summary>
    /// Unique only within one scenario. It is separate from Position, so lines can be reordered
    /// without rewriting keys.
    /// </summary>
    [Column("LINENUM")]
    public int LineNumber { get; set; }

    /// <summary>
    /// The same order may in principle appear in several scenarios, since the key does not include
    /// DocEntry.
    /// </summary>
    [Column("DOCENTRY")]
    public int DocEntry { get; set; }

    /// <summary>1-based rank in the sequence.</summary>
    [Column("POSITION")]
    public int Position { get; set; }

    /// <summary>"Y"/"N" — the saved pin.</summary>
    [Column("PINNED")]
    [StringLength(1)]
    public required string Pinned { get; set; }
}
