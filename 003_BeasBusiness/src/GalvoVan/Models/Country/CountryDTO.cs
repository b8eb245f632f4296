/*
 * Carries a country's code and name to callers.
 */
namespace BeasBusiness.Models.Country;

public class CountryDto
{
	public required string Code { get; set; }
	public string? Name { get; set; }
}
