/*
 * Carries a time type to clients with the same five fields as TimeTypeDB, without the mapping
 * attributes.
 */
namespace BeasBusiness.Models.TimeType;

public class TimeTypeDto
{
    public required string Code {get; set;}
    public string? Description {get; set;}
    public string? GroupId {get; set;}
    public decimal? AdditionalCostGkPercent {get; set;}
    public decimal? AdditionalCostVkPercent {get; set;}
}
