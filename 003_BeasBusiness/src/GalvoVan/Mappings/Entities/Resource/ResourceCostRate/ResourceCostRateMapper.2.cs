/*
 * Builds a cost rate DTO from a header row and an optional line row. It always fills the code,
 * description and validity dates from the header, and takes the cost and audit fields only from a
 * line when one is present.
 */
using BeasBusiness.Models.Resource.ResourceCostRate;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Resource.ResourceCostRate;

internal static class ResourceCostRateMapper
{
    /// <summary>
    /// The line argument may be null, as from an outer join. In that case IsAssigned is false and
    /// Overhead, FullCost and all four audit fields come out null, because the audit values are
    /// read from the line and not from the header.
    /// </summary>
    public static readonly Expression<Func<ResourceCostRateHeadDB, ResourceCostRateDB, ResourceCostRateDto>> FromDbToDto =
        (head, line) => new ResourceCostRateDto
        {
            CostRate = head.CostRateCode.Trim(),
            Description = head.Description,

            ValidFrom = head.ValidFrom,
            ValidTo = head.ValidTo,

            IsAssigned = line != null,
            Overhead = line != null ? line.Overhead : null,
            FullCost = line != null ? line.FullCost : null,

            CreatedTimestamp = line != null ? line.CreatedTimestamp : null,
            CreatedUser = line != null ? line.CreatedUser : null,

            ModifiedTimestamp = line != null ? line.ModifiedTimestamp : null,
            ModifiedUser = line != null ? line.ModifiedUser : null
        };
}
