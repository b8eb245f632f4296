using BeasBusiness.Models.Resource.ResourceCostRate;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceCostRates;

public partial class ResourceCostRatesService
{
    /// <summary>
    /// Every cost-rate head, each with this resource's assignment when there is one: an assigned
    /// row carries the resource's Overhead, FullCost and audit fields, an unassigned one only the
    /// head fields. Ordered by cost-rate code.
    /// </summary>
    private IQueryable<ResourceCostRateDto> BuildCostRatesQuery(string trimmedResourceCode) =>
        from head in beasContext.ResourceCostRateHeads.AsNoTracking()
        join rate in beasContext.ResourceCostRates.AsNoTracking().Where(x => x.ResourceCode == trimmedResourceCode)
            on head.CostRateCode equals rate.CostRateCode into rates
        from rate in rates.DefaultIfEmpty()
        orderby head.CostRateCode
        select new ResourceCostRateDto
        {
            CostRate = head.CostRateCode.Trim(),
            Description = head.Description,
            ValidFrom = head.ValidFrom,
            ValidTo = head.ValidTo,
            IsAssigned = rate != null,
            Overhead = rate != null ? rate.Overhead : null,
            FullCost = rate != null ? rate.FullCost : null,
            CreatedTimestamp = rate != null ? rate.CreatedTimestamp : null,
            CreatedUser = rate != null ? rate.CreatedUser : null,
            ModifiedTimestamp = rate != null ? rate.ModifiedTimestamp : null,
            ModifiedUser = rate != null ? rate.ModifiedUser : null,
        };
}
