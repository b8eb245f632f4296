using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Project;

/// <summary>
/// Read-only flat projection of OPRJ for lookups and validation.
/// </summary>
public class ProjectDto
{
    /// <summary>Project code (PrjCode). Primary key in SAP.</summary>
    [StringLength(20)]
    public required string Code { get; set; }

    /// <summary>Project name.</summary>
    public string? Name { get; set; }

    /// <summary>Indicates whether the project is active.</summary>
    public bool Active { get; set; }
}
