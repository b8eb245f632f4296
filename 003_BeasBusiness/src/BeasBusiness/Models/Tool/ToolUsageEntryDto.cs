/*
 * One place a tool is used; Category defaults to empty.
 */
namespace BeasBusiness.Models.Tool;

public class ToolUsageEntryDto
{
  public string Category { get; set; } = "";
  public string? Context { get; set; }
  public string? Reference { get; set; }
  public string? Description { get; set; }
}
