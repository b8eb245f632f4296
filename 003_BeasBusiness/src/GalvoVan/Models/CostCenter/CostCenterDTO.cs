/*
 * Exposes only a cost center's code and name, without dimension or lock.
 */
namespace BeasBusiness.Models.CostCenter;

public class CostCenterDto
{
	public required string Code { get; set; }
	public string? Name { get; set; }
}
