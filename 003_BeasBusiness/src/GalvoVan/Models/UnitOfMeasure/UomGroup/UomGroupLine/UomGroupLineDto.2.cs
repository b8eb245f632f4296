/*
 * Carries one group line as plain ids and quantities, without the group or unit objects.
 */
namespace BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine
{
  public class UomGroupLineDto
  {
    public required int UgpEntry { get; set; }

    public required int LineNumber { get; set; }

    public required int UomEntry { get; set; }

    public decimal? UnitQuantity { get; set; }

    public decimal? BaseQuantity { get; set; }
  }
}
