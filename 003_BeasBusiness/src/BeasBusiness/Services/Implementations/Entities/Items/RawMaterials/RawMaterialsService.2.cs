/*
 * Keeps raw materials in beasContext: it reads one by code, inserts, updates and deletes. Each
 * write is saved immediately with SaveChangesAsync and returned as a DTO built by compiling
 * RawMaterialMapper.FromDbToDto. Writes stamp the caller's user name and the local time from
 * DateTime.Now. Deletion is refused while any item still refers to the raw material through
 * RawMaterialCode.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Mappings.Entities.Item.RawMaterial;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using BeasBusiness.Models.Item;

namespace BeasBusiness.Services.Implementations.Entities.Items.RawMaterials
{
    public class RawMaterialsService : IRawMaterialsRepository
    {
        private readonly BeasDbContext beasContext;

        public RawMaterialsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// This is an untracked lookup that returns null when no row has the code, while
        /// UpdateAsync and DeleteAsync throw KeyNotFoundException in that case.
        /// </summary>
        public async Task<RawMaterialDto?> GetByKeyAsync(string code)
        {
            var result = await beasContext.RawMaterials
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == code);
            if (result == null)
                return null;
            return RawMaterialMapper.FromDbToDto.Compile().Invoke(result);
        }

        public async Task<RawMaterialDto> CreateAsync(RawMaterialDto dto, string currentUser)
        {
            // A single timestamp is taken, so the created and modified stamps of a new row are
            // identical.
            var now = DateTime.Now;
            var dbEntity = new RawMaterialDB
            {
                Code = dto.Code.Trim(),
                Description = dto.Description,
                GroupId = dto.GroupId,
                Density = dto.Density,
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

            return RawMaterialMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<RawMaterialDto> UpdateAsync(string code, RawMaterialDto dto, string currentUser)
        {
            // The row is loaded with tracking so the property changes below are detected and
            // written by SaveChangesAsync.
            var dbEntity = await beasContext.RawMaterials
                .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                throw new KeyNotFoundException($"RawMaterial with code '{code}' not found.");

            // Code and the Created fields are never changed here. Every other field is overwritten
            // from the DTO as given.
            dbEntity.Description = dto.Description;
            dbEntity.GroupId = dto.GroupId;
            dbEntity.Density = dto.Density;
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

            return RawMaterialMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            var dbEntity = await beasContext.RawMaterials
                .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                throw new KeyNotFoundException($"RawMaterial with code '{code}' not found.");

            // Counting rather than checking existence lets the message report the number, e.g. 3
            // referencing items gives "used in 3 item(s)".
            var usedByCount = await beasContext.Items.CountAsync(i => i.RawMaterialCode == code);
            if (usedByCount > 0)
                throw new InvalidOperationException($"Raw material '{code}' cannot be deleted because it is used in {usedByCount} item(s).");

            beasContext.RawMaterials.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
