/*
 * Defines the projection that turns a cost rate header row into its DTO, copying each field as it
 * is and trimming only the code.
 */
using BeasBusiness.Models.Resource.ResourceCostRate;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Resource.ResourceCostRate;

internal static class ResourceCostRateHeadMapper
{
    /// <summary>
    /// As an expression tree this can be passed to an IQueryable Select and translated by the query
    /// provider; the trim turns a padded code such as "CR01  " into "CR01".
    /// </summary>
    public static readonly Expression<Func<ResourceCostRateHeadDB, ResourceCostRateHeadDto>> FromDbToDto =
        db => new ResourceCostRateHeadDto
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
