/*
 * Exposes a cost carrier's code and description to callers.
 */
namespace BeasBusiness.Models.CostCarrier;

public class CostCarrierDto
{
	public required string Code { get; set; }
	public string? Description { get; set; }
}
