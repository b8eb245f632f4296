/*
 * Carries a time type group's required code and optional description.
 */
namespace BeasBusiness.Models.TimeTypeGroup;

public class TimeTypeGroupDto
{
    public required string Code {get; set;}
    public string? Description {get; set;}
}
