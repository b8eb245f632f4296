/*
 * Reads and maintains raw materials with one mapper, used both as a query projection and, compiled
 * through the cache, for single loaded entities. Create trims the code, rejects duplicates and
 * fills a missing density with a default. Update, by contrast, insists on an explicit density.
 * Deletion is refused while any item still refers to the raw material through its raw material
 * code.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.RawMaterial;
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;

namespace BeasBusiness.Services.Implementations.Entities.Items.RawMaterials
{
    public class RawMaterialsService(BeasDbContext beasContext) : IRawMaterialsRepository
    {
        public IQueryable<global::BeasBusiness.Models.Item.RawMaterial.RawMaterialDto> Get() => beasContext.RawMaterials.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Item.RawMaterial.RawMaterialMapper.FromDbToDto);
        private readonly BeasDbContext beasContext = beasContext;

        /// <summary>
        /// Applied only on create when the DTO leaves density empty; update throws instead of
        /// falling back to this value.
        /// </summary>
        private const decimal DefaultDensity = 1m;

        /// <summary>
        /// Matches the code exactly as given and returns null when no raw material has it.
        /// </summary>
        public async Task<RawMaterialDto> GetByKeyAsync(string code)
        {
            var entity = await beasContext.RawMaterials
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == code);

            return entity is null
                ? null
                : ExpressionCompileCache.CompileCached(RawMaterialMapper.FromDbToDto).Invoke(entity);
        }

        public async Task<RawMaterialDto> CreateAsync(RawMaterialDto dto, string currentUser)
        {
            // The duplicate check and the stored key both use the trimmed code, so surrounding
            // spaces cannot produce a second record for the same code.
            var code = dto.Code.Trim();

            if (await beasContext.RawMaterials.AnyAsync(x => x.Code == code))
            {
                throw new AlreadyExistsException(RecordType.RAW_MATERIAL, code);
            }

            // The created and modified fields share one timestamp. Density falls back to the
            // default: a null density stores 1, while 0.8 is kept as given.
            var now = DateTime.Now;
            var dbEntity = new RawMaterialDB
            {
                Code = code,
                Description = dto.Description,
                GroupId = dto.GroupId,
                Density = dto.Density ?? DefaultDensity,
                Price = dto.Price,
                Property1 = dto.Property1,
                Property2 = dto.Property2,
                Property3 = dto.Property3,
                Property4 = dto.Property4,
                UDF1 = dto.UDF1,
                UDF2 = dto.UDF2,
                UDF3 = dto.UDF3,
                UDF4 = dto.UDF4,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.RawMaterials.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return ExpressionCompileCache.CompileCached(RawMaterialMapper.FromDbToDto).Invoke(dbEntity);
        }

        public async Task<RawMaterialDto> UpdateAsync(string code, RawMaterialDto dto, string currentUser)
        {
            // Tracked load so SaveChangesAsync writes the assignments below; the key is matched
            // untrimmed and never changed.
            var dbEntity = await beasContext.RawMaterials.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity is null)
            {
                throw new EntityNotFoundException(RecordType.RAW_MATERIAL, code);
            }

            // Checked before any field is assigned, so a missing density leaves the entity
            // untouched and nothing is saved.
            var density = dto.Density ?? throw FieldValidationException.Required("Density");

            // All other fields are copied as given, nulls included, so omitted values clear the
            // stored ones.
            dbEntity.Description = dto.Description;
            dbEntity.GroupId = dto.GroupId;
            dbEntity.Density = density;
            dbEntity.Price = dto.Price;
            dbEntity.Property1 = dto.Property1;
            dbEntity.Property2 = dto.Property2;
            dbEntity.Property3 = dto.Property3;
            dbEntity.Property4 = dto.Property4;
            dbEntity.UDF1 = dto.UDF1;
            dbEntity.UDF2 = dto.UDF2;
            dbEntity.UDF3 = dto.UDF3;
            dbEntity.UDF4 = dto.UDF4;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return ExpressionCompileCache.CompileCached(RawMaterialMapper.FromDbToDto).Invoke(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            var dbEntity = await beasContext.RawMaterials.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity is null)
            {
                throw new EntityNotFoundException(RecordType.RAW_MATERIAL, code);
            }

            // Only items are checked as references; any item carrying this raw material code
            // blocks deletion.
            var inUse = await beasContext.Items.CountAsync(i => i.RawMaterialCode == code) > 0;
            if (inUse)
            {
                throw new EntityInUseException(RecordType.RAW_MATERIAL, [code], [RecordType.ITEM]);
            }

            beasContext.RawMaterials.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
