/*
 * Keeps resource type codes and their descriptions. Get hands out a composable no-tracking
 * projection, and the keyed methods load single rows by code. Create trims the code and rejects
 * blank or already used codes. Update changes only the description and the audit fields. Delete
 * refuses while any resource or downtime still names the type.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource.ResourceType;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Models.Resource.ResourceType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceTypes
{
    public class ResourceTypesService : IResourceTypesRepository
    {
        /// <summary>
        /// The mapper expression is used as a query projection, so callers can add filters and
        /// paging before the query runs in the database.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Resource.ResourceType.ResourceTypeDto> Get() => beasContext.ResourceTypes.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Resource.ResourceType.ResourceTypeMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public ResourceTypesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<ResourceTypeDto?> GetByKeyAsync(string code)
        {
            var dbEntity = await beasContext.ResourceTypes.AsNoTracking().FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
            {
                return null;
            }

            return ResourceTypeMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task<ResourceTypeDto> CreateAsync(ResourceTypeDto dto, string currentUser)
        {
            // A null code becomes a null trimmed value, which the whitespace check then rejects.
            // Only the trimmed form is stored and checked for duplicates.
            var trimmedCode = dto.Code?.Trim();
            if (string.IsNullOrWhiteSpace(trimmedCode))
            {
                throw new ArgumentException("Resource type code is required.");
            }

            // The duplicate check runs before the insert, so a taken code fails with
            // InvalidOperationException and not with a database error.
            var exists = await beasContext.ResourceTypes.AnyAsync(x => x.Code == trimmedCode);
            if (exists)
            {
                throw new InvalidOperationException($"Resource type '{trimmedCode}' already exists.");
            }

            var now = DateTime.Now;

            var dbEntity = new ResourceTypeDB
            {
                Code = trimmedCode,
                Description = dto.Description,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.ResourceTypes.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return ResourceTypeMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task<ResourceTypeDto> UpdateAsync(string code, ResourceTypeDto dto, string currentUser)
        {
            // The route code must equal the trimmed DTO code by ordinal comparison. So "ABC"
            // against " ABC " passes, but "ABC" against "abc" throws. The route code itself is not
            // trimmed.
            if (!string.Equals(code, dto.Code?.Trim(), StringComparison.Ordinal))
            {
                throw new ArgumentException("Resource type code cannot be changed.");
            }

            // The lookup uses the route code as given, which the check above ensures equals the
            // trimmed DTO code.
            var dbEntity = await beasContext.ResourceTypes.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Resource type with code '{code}' not found.");
            }

            dbEntity.Description = dto.Description;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return ResourceTypeMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            var dbEntity = await beasContext.ResourceTypes.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Resource type with code '{code}' not found.");
            }

            // Guard referential integrity: the type cannot be deleted while anything uses it.
            var resourceRefs = await beasContext.Resources.CountAsync(r => r.ResourceType == code);
            var downtimeRefs = await beasContext.ResourceDowntimes.CountAsync(d => d.ResourceType == code);
            if (resourceRefs > 0 || downtimeRefs > 0)
            {
                var parts = new List<string>();
                if (resourceRefs > 0) parts.Add($"{resourceRefs} resource(s)");
                if (downtimeRefs > 0) parts.Add($"{downtimeRefs} downtime(s)");
                throw new InvalidOperationException(
                    $"Resource type '{code}' cannot be deleted because it is used by {string.Join(" and ", parts)}.");
            }

            beasContext.ResourceTypes.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
