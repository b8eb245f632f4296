/*
 * Holds a unit group with its lines as a plain in-memory list, without BaseUomEntry.
 */
namespace BeasBusiness.Models.UnitOfMeasure.UomGroup
{
  internal class UomGroupDomain
  {
    public required int UgpEntry { get; set; }
    public required string UgpCode { get; set; }
    public string? UgpName { get; set; }

    internal List<UomGroupLine.UomGroupLineDomain> Lines { get; set; } = [];
  }
}
