/*
 * Projects a cost-rate head row and an optional line row into one ResourceCostRateDto, and is kept
 * as an expression tree so that a query provider can translate it or callers can compile it.
 */
using BeasBusiness.Models.Resource.ResourceCostRate;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Resource.ResourceCostRate
{
    /// <summary>
    /// When line is null, IsAssigned becomes false and every line-derived field is null, while head
    /// values still fill the DTO; CostRateCode is trimmed of surrounding whitespace.
    /// </summary>
    internal static class ResourceCostRateMapper
    {
        // MAPPING OF ATTRIBUTES UPON CREATION
        public static readonly Expression<Func<ResourceCostRateHeadDB, ResourceCostRateDB, ResourceCostRateDto>> FromDbToDto
        = (head, line) => new ResourceCostRateDto
        {
            // HEAD INFO
            CostRate = head.CostRateCode.Trim(),
            Description = head.Description,
            ValidFrom = head.ValidFrom,
            ValidTo = head.ValidTo,

            // LINE INFO
            IsAssigned = line != null ? true : false,
            Overhead = line != null ? line.Overhead : null,
            FullCost = line != null ? line.FullCost : null,
            CreatedTimestamp = line != null ? line.CreatedTimestamp : null,
            CreatedUser = line != null ? line.CreatedUser : null,
            ModifiedTimestamp = line != null ? line.ModifiedTimestamp : null,
            ModifiedUser = line != null ? line.ModifiedUser : null
        };
    }
}
