/*
 * Holds one group line in memory; Group and UnitOfMeasure are neither required nor initialized, so
 * they stay null until something assigns them.
 */
namespace BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine
{
  internal class UomGroupLineDomain
  {
    public required int UgpEntry { get; set; }
    internal UomGroupDomain Group { get; set; }

    public required int LineNumber { get; set; }
    public required int UomEntry { get; set; }
    internal virtual UnitOfMeasureDomain UnitOfMeasure { get; set; }

    public decimal? UnitQuantity { get; set; }
    public decimal? BaseQuantity { get; set; }
  }
}
