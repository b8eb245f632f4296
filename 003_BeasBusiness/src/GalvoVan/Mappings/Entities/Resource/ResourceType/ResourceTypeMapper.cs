/*
 * Projects a resource type row into its DTO as an expression tree, copying the code, description
 * and audit fields.
 */
using BeasBusiness.Models.Resource.ResourceType;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Resource.ResourceType
{
    internal static class ResourceTypeMapper
    {
        /// <summary>
        /// Code is copied untrimmed, unlike the trimmed codes in the other resource mappers.
        /// </summary>
        public static readonly Expression<Func<ResourceTypeDB, ResourceTypeDto>> FromDbToDto = db => new ResourceTypeDto
        {
            Code = db.Code,
            Description = db.Description,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
    }
}
