/*
 * Looks up, creates, updates and deletes calculation schemas keyed by code. Create and update map
 * the DTO to a domain object and call Validate before touching the database; ApplyDomain then
 * copies the domain values onto the entity and turns each boolean flag into 1 or 0. Create rejects
 * a code that already exists and update refuses any change of code. Both stamp the current user
 * and local time, save at once and return the saved entity mapped back to a DTO.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.CalculationSchema;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.CalculationSchema
{
    public partial class CalculationSchemasService : ICalculationSchemasRepository
    {
        // Inject the database context
        private readonly BeasDbContext beasContext;
        public CalculationSchemasService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Filters the class's Get query by exact code and returns null when no schema matches.
        /// </summary>
        public Task<CalculationSchemaDto?> GetByKeyAsync(string code)
        {
            return Get().FirstOrDefaultAsync(x => x.Code == code);
        }

        public async Task<CalculationSchemaDto> CreateAsync(CalculationSchemaDto dto, string currentUser)
        {
            CalculationSchemaDomain domain = CalculationSchemaMapper.FromDtoToDomain(dto);
            // Validate runs before any query, so input it rejects never reaches the database.
            domain.Validate();

            // The trimmed code is used both for the duplicate check and as the stored key: " S1 "
            // is checked and saved as "S1". The null-forgiving operator assumes the code is not
            // null at this point.
            var trimmedCode = domain.Code!.Trim();
            bool exists = await beasContext.CalculationSchemas
                .AnyAsync(x => x.Code == trimmedCode);
            if (exists)
                throw new InvalidOperationException($"Calculation schema '{trimmedCode}' already exists.");

            DateTime now = DateTime.Now;
            var dbEntity = new CalculationSchemaDB
            {
                Code = trimmedCode,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };
            ApplyDomain(dbEntity, domain);

            beasContext.CalculationSchemas.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return CalculationSchemaMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<CalculationSchemaDto?> UpdateAsync(string code, CalculationSchemaDto dto, string currentUser)
        {
            // The route code must equal the trimmed DTO code exactly and case-sensitively: code
            // "S1" with dto.Code " S1 " passes, while "s1" fails with ArgumentException.
            if (!string.Equals(code, dto.Code?.Trim(), StringComparison.Ordinal))
                throw new ArgumentException("Calculation schema code cannot be changed.");

            CalculationSchemaDomain domain = CalculationSchemaMapper.FromDtoToDomain(dto);
            domain.Validate();

            CalculationSchemaDB? dbEntity = await beasContext.CalculationSchemas
                .FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity is null)
                throw new KeyNotFoundException($"Calculation schema with code '{code}' not found.");

            // Code and the created stamps stay as stored; only the domain values and the modified
            // stamps change.
            ApplyDomain(dbEntity, domain);
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();
            return CalculationSchemaMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        /// <summary>
        /// A missing code throws KeyNotFoundException; otherwise the tracked row is removed when
        /// SaveChangesAsync runs.
        /// </summary>
        public async Task DeleteAsync(string code)
        {
            CalculationSchemaDB? dbEntity = await beasContext.CalculationSchemas
                .FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity is null)
                throw new KeyNotFoundException($"Calculation schema with code '{code}' not found.");

            beasContext.CalculationSchemas.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        // Write the domain values into the database entity.
        private static void ApplyDomain(CalculationSchemaDB dbEntity, CalculationSchemaDomain domain)
        {
            dbEntity.Description = domain.Description;
            dbEntity.Info = domain.Info;
            dbEntity.UDF1 = domain.UDF1;
            dbEntity.UDF2 = domain.UDF2;
            dbEntity.UDF3 = domain.UDF3;
            dbEntity.UDF4 = domain.UDF4;
            // The boolean flags are stored as integers: true becomes 1 and false becomes 0.
            dbEntity.CalculateSubassembly = domain.CalculateSubassembly ? 1 : 0;
            dbEntity.SchemaBySubassembly = domain.SchemaBySubassembly ? 1 : 0;
            dbEntity.LockChange = domain.LockChange ? 1 : 0;
            dbEntity.DisableSchemaView = domain.DisableSchemaView ? 1 : 0;
            dbEntity.CalculateAutomatic = domain.CalculateAutomatic ? 1 : 0;
            dbEntity.NoBestOffers = domain.NoBestOffers ? 1 : 0;
            dbEntity.UseActualPrice = domain.UseActualPrice ? 1 : 0;
        }
    }
}
