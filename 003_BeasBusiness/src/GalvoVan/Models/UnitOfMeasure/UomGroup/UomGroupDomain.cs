/*
 * Holds a unit-of-measure group, meaning its entry, code and name, together with its lines in
 * domain form.
 */
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;

namespace BeasBusiness.Models.UnitOfMeasure.UomGroup;

internal class UomGroupDomain
{
    public required int UgpEntry { get; set; }
    public required string UgpCode { get; set; }
    public string? UgpName { get; set; }
    internal List<UomGroupLineDomain> Lines { get; set; } = new();
}
