using System;
using System.Collections.Generic;

namespace BeasBusiness.Models.PlanningPoolScenario;

/// <summary>
/// Read model for a saved planning pool scenario (BEASWEB_PLANNING_POOL_SCENARIO header).
/// </summary>
public class PlanningPoolScenarioDto
{
    /// <summary>GUID, assigned by the application.</summary>
    public required string Id { get; set; }

    public required string Name { get; set; }

    public required string OwnerCode { get; set; }

    /// <summary>"PRIVATE" (owner only) or "SHARED" (every user).</summary>
    public required string Visibility { get; set; }

    /// <summary>Finite-capacity rule code.</summary>
    public required string Rule { get; set; }

    /// <summary>Include Open orders too.</summary>
    public bool IncludeUnconfirmed { get; set; }

    /// <summary>Timestamp of the last save; null if never written.</summary>
    public DateTime? Modified { get; set; }

    /// <summary>
    /// Computed per requesting user, not stored in the scenario table.
    /// </summary>
    public bool CanEdit { get; set; }

    /// <summary>
    /// Also computed per user; kept separate from CanEdit, so the two rights can differ.
    /// </summary>
    public bool CanManage { get; set; }

    /// <summary>The scenario's ordered orders, as position rows.</summary>
    public List<PlanningPoolScenarioLineDto> Lines { get; set; } = [];
}

/// <summary>One open order in a planning pool scenario's sequence.</summary>
public class PlanningPoolScenarioLineDto
{
    /// <summary>DocEntry of the sequenced order.</summary>
    public int DocEntry { get; set; }

    /// <summary>1-based position in the sequence.</summary>
    public int Position { get; set; }

    /// <summary>
    /// A pinned line keeps its position when the sequence is recomputed.
    /// </summary>
    public bool Pinned { get; set; }
}

/// <summary>
/// Write model for creating or updating a planning pool scenario. Every field is optional.
/// </summary>
public class PlanningPoolScenarioWriteDto
{
    /// <summary>
    /// A null field leaves the stored value unchanged, while an empty Lines list differs from a
    /// null one.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>PRIVATE or SHARED.</summary>
    public string? Visibility { get; set; }

    /// <summary>Rule code.</summary>
    public string? Rule { get; set; }

    /// <summary>Include Open orders too.</summary>
    public bool? IncludeUnconfirmed { get; set; }

    /// <summary>The new position-ordered sequence.</summary>
    public List<PlanningPoolScenarioLineDto>? Lines { get; set; }
}
