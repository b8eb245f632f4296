/*
 * Carries a unit group out of the service; Lines defaults to empty, so it is null only if set so.
 */
namespace BeasBusiness.Models.UnitOfMeasure.UomGroup
{
  public class UomGroupDto
  {
    public required int UgpEntry { get; set; }
    public required string UgpCode { get; set; }
    public string? UgpName { get; set; }

    public IEnumerable<UomGroupLine.UomGroupLineDto> Lines { get; set; } = [];
  }
}
