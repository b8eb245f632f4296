/*
 * Reads, creates, updates and deletes operation type records in BeasDbContext, each located by its
 * code string. Nullable DTO flags are stored as nullable integers through BoolToInt. Each write
 * records the acting user and the current UTC time. The result of each method is turned back into
 * a DTO by compiling the mapper's FromDbToDto expression on that call. Deletion is refused while
 * any item routing still references the code.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Item.OperationType;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.Items.OperationTypes
{
    public class OperationTypesService : IOperationTypesRepository
    {
        private readonly BeasDbContext beasContext;

        public OperationTypesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Maps true to 1, false to 0 and null to null, so an unset flag stays unset in its column
        /// rather than becoming 0.
        /// </summary>
        private static int? BoolToInt(bool? value)
        {
            if (!value.HasValue)
                return null;

            return value.Value ? 1 : 0;
        }

        public async Task<OperationTypeDto?> GetByKeyAsync(string code)
        {
            // No tracking is needed because nothing is saved after this read. It yields null when
            // no row matches the code exactly.
            var dbEntity = await beasContext.OperationTypes
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == code);

            return dbEntity == null
                ? null
                : OperationTypeMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task<OperationTypeDto> CreateAsync(OperationTypeDto dto, string currentUser)
        {
            // A single timestamp is taken so the created and modified stamps of a new record are
            // identical.
            var now = DateTime.UtcNow;

            // Only Code is trimmed here, while the other methods compare the code exactly, so " A1
            // " is stored as "A1" and later found only by "A1".
            var dbEntity = new OperationTypeDB
            {
                Code = dto.Code.Trim(),
                InternalId = dto.InternalId,
                Description = dto.Description,
                BitmapId = dto.BitmapId,
                ColorId = dto.ColorId,
                ExternalId = dto.ExternalId,
                CreateServiceOrder = BoolToInt(dto.CreateServiceOrder),
                CreatePurchaseOrder = BoolToInt(dto.CreatePurchaseOrder),
                CreateTime = BoolToInt(dto.CreateTime),
                CreateCosts = BoolToInt(dto.CreateCosts),
                CreateStep = BoolToInt(dto.CreateStep),
                WithoutTime = BoolToInt(dto.WithoutTime),
                Milestone = BoolToInt(dto.Milestone),
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.OperationTypes.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return OperationTypeMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task<OperationTypeDto> UpdateAsync(string code, OperationTypeDto dto, string currentUser)
        {
            // This query is tracked, unlike GetByKeyAsync, so the property changes below are
            // detected and written by SaveChangesAsync.
            var dbEntity = await beasContext.OperationTypes.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
                throw new KeyNotFoundException($"OperationType with code '{code}' not found.");

            // Code and the created stamps are left as they are, but every other field is
            // overwritten, so a null in the DTO clears the stored value.
            dbEntity.InternalId = dto.InternalId;
            dbEntity.Description = dto.Description;
            dbEntity.BitmapId = dto.BitmapId;
            dbEntity.ColorId = dto.ColorId;
            dbEntity.ExternalId = dto.ExternalId;

            dbEntity.CreateServiceOrder = BoolToInt(dto.CreateServiceOrder);
            dbEntity.CreatePurchaseOrder = BoolToInt(dto.CreatePurchaseOrder);
            dbEntity.CreateTime = BoolToInt(dto.CreateTime);
            dbEntity.CreateCosts = BoolToInt(dto.CreateCosts);
            dbEntity.CreateStep = BoolToInt(dto.CreateStep);
            dbEntity.WithoutTime = BoolToInt(dto.WithoutTime);
            dbEntity.Milestone = BoolToInt(dto.Milestone);

            dbEntity.ModifiedTimestamp = DateTime.UtcNow;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return OperationTypeMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            var dbEntity = await beasContext.OperationTypes.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
                throw new KeyNotFoundException($"OperationType with code '{code}' not found.");

            // Counts item routings whose OperationType equals the code. A nonzero count throws
            // before Remove, so the record stays in place.
            var usageCount = await beasContext.ItemRoutings
                .CountAsync(i => i.OperationType == code);

            if (usageCount > 0)
            {
                throw new InvalidOperationException(
                    $"Operation type '{code}' cannot be deleted because it is used in {usageCount} operation(s).");
            }

            beasContext.OperationTypes.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
