/*
 * Projects a cost-rate header row into its DTO as an expression tree, so a LINQ query can use it
 * in a Select and keep the mapping inside the query.
 */
using BeasBusiness.Models.Resource.ResourceCostRate;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Resource.ResourceCostRate
{
    internal static class ResourceCostRateHeadMapper
    {
        /// <summary>
        /// Only the code is trimmed; the description, the validity dates and the audit fields are
        /// copied exactly as stored.
        /// </summary>
        public static readonly Expression<Func<ResourceCostRateHeadDB, ResourceCostRateHeadDto>> FromDbToDto = db => new ResourceCostRateHeadDto
        {
            CostRate = db.CostRateCode.Trim(),
            Description = db.Description,
            ValidFrom = db.ValidFrom,
            ValidTo = db.ValidTo,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }
}
