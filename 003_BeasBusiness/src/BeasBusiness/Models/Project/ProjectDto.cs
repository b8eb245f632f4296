/*
 * Shapes a project for callers, with Active as a bool where ProjectDB holds a one-character flag.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Project;

public class ProjectDto
{
  [StringLength(20)]
  public required string Code { get; set; }

  public string? Name { get; set; }

  public bool Active { get; set; }
}
