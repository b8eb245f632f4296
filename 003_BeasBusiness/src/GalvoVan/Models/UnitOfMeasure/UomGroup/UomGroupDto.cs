/*
 * Shape of a unit-of-measure group for callers. Lines defaults to an empty array.
 */
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;

namespace BeasBusiness.Models.UnitOfMeasure.UomGroup;

public class UomGroupDto
{
    public required int UgpEntry { get; set; }
    public required string UgpCode { get; set; }
    public string? UgpName { get; set; }
    public IEnumerable<UomGroupLineDto> Lines { get; set; } = Array.Empty<UomGroupLineDto>();
}
