/*
 * Projects a ResourceTypeDB row into a ResourceTypeDto, copying the code, description and audit
 * fields unchanged.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Resource.ResourceType;

namespace BeasBusiness.Mappings.Entities.Resource.ResourceType;

internal static class ResourceTypeMapper
{
    /// <summary>
    /// No field is trimmed here, so Code keeps any padding stored in the row.
    /// </summary>
    public static readonly Expression<Func<ResourceTypeDB, ResourceTypeDto>> FromDbToDto =
        db => new ResourceTypeDto
        {
            Code = db.Code,
            Description = db.Description,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,
        };
}
