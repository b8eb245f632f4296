/*
 * Reads and updates precalculation records through the database context, converting between stored
 * entities and DTOs with the precalculation mapper. Reads run untracked. An update turns the DTO
 * into a domain object, validates it, copies part of it onto a tracked entity, stamps modification
 * data and saves.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Mappings.Entities.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
    /// <summary>
    /// Provides operations for managing precalculations.
    /// </summary>
    public class PrecalculationsService : IPrecalculationsRepository
    {
        private readonly BeasDbContext beasContext;

        public PrecalculationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
        public async Task<PrecalculationDto?> GetByKeyAsync(int id)
        {
            var entity = await beasContext.Precalculations
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == id);

            // The mapper's expression is compiled on every call before it is invoked, and an id
            // with no row gives null rather than an exception.
            return entity == null ? null : PrecalculationMapper.FromDbToDto.Compile().Invoke(entity);
        }

        public async Task<PrecalculationDto> UpdateAsync(int id, PrecalculationDto dto, string currentUser)
        {
            // Validation runs before any query, so an invalid DTO fails without touching the
            // database.
            var domain = PrecalculationMapper.FromDtoToDomain(dto);
            domain.Validate();

            // Loaded without AsNoTracking so that SaveChangesAsync detects the property changes
            // below.
            var entity = await beasContext.Precalculations.FirstOrDefaultAsync(x => x.Id == id);

            if (entity == null)
                throw new KeyNotFoundException($"Precalculation '{id}' not found.");

            // Only Info and NotificationInfo come from the DTO, and every other stored column
            // keeps its value.
            entity.Info = domain.Info;
            entity.NotificationInfo = domain.NotificationInfo;

            entity.ModifiedTimestamp = DateTime.Now;
            entity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return PrecalculationMapper.FromDbToDto.Compile().Invoke(entity);
        }
    }
}
