/*
 * Domain form of a group line, with the same keys and quantities as UomGroupLineDB and optional
 * links to its group and unit.
 */
namespace BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;

internal class UomGroupLineDomain
{
    public required int UgpEntry { get; set; }

    // Navigation property
    internal UomGroupDomain? Group { get; set; }

    public required int LineNumber { get; set; }
    public required int UomEntry { get; set; }

    // Navigation property
    internal virtual UnitOfMeasureDomain? UnitOfMeasure { get; set; }

    public decimal? UnitQuantity { get; set; }
    public decimal? BaseQuantity { get; set; }
}
