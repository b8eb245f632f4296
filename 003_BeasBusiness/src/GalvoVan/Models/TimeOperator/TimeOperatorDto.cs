/*
 * Carries a time operator's required code and optional name to clients.
 */
namespace BeasBusiness.Models.TimeOperator;

public class TimeOperatorDto
{
    public required string Code {get; set;}
    public string? Name {get; set;}
}
