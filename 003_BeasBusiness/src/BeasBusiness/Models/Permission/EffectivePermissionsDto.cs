using System.Collections.Generic;

namespace BeasBusiness.Models.Permission;

/// <summary>
/// Snapshot of the current user's effective permissions.
/// </summary>
public class EffectivePermissionsDto
{
    /// <summary>
    /// Resource code → access level code (N/R/F).
    /// </summary>
    public Dictionary<string, string> Levels { get; set; } = new();

    /// <summary>
    /// Carried separately from Levels, so a superuser need not have an entry for each resource.
    /// </summary>
    public bool IsSuperuser { get; set; }
}
