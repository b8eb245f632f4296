/*
 * Creates, reads, updates and deletes routing header rows, identified by item code, through the
 * injected EF Core context. The read loads the row without tracking. Update and delete load a
 * tracked entity, change or remove it, and then call SaveChangesAsync. Create and update write the
 * DTO values into the entity and stamp the audit user and time. Each method that returns a DTO
 * builds it by compiling the RoutingHeaderMapper.FromDbToDto expression and applying it to the
 * entity.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.RoutingHeader;
using BeasBusiness.Models.RoutingHeader;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.RoutingHeaders
{
    public class RoutingHeadersService : IRoutingHeadersRepository
    {
        /// <summary>
        /// All methods share this context, so whatever it is tracking when SaveChangesAsync runs is
        /// written in that call.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public RoutingHeadersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<RoutingHeaderDto?> GetByKeyAsync(string itemCode)
        {
            // The entity is not attached to the context, so nothing done with it here can be saved
            // later.
            RoutingHeaderDB? dbEntity = await beasContext.RoutingHeaders
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode);

            // A missing key returns null here, whereas UpdateAsync and DeleteAsync throw for the
            // same case.
            if (dbEntity is null) return null;

            // Compile() turns the mapping expression into a delegate on every call, and the
            // delegate is then invoked on the loaded entity.
            return RoutingHeaderMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task<RoutingHeaderDto> CreateAsync(RoutingHeaderDto dto, string currentUser)
        {
            // One captured value makes the created and modified stamps identical on a new row; it
            // is local time, not UTC.
            DateTime now = DateTime.Now;

            RoutingHeaderDB dbEntity = new RoutingHeaderDB
            {
                ItemCode = dto.ItemCode.Trim(),
                ForItemCode = dto.ForItemCode,
                MatchCode = dto.MatchCode,
                Type = dto.Type,
                Description = dto.Description,
                Remarks = dto.Remarks,
                ColorId = dto.ColorId,
                BitmapName = dto.BitmapName,
                RevisionLevel = dto.RevisionLevel,
                Version = dto.Version,
                Status = dto.Status,
                CanModify = dto.CanModify,
                Release = dto.Release,
                ReleasePersName = dto.ReleasePersName,
                ReleaseStationId = dto.ReleaseStationId,
                ReleaseDate = dto.ReleaseDate,
                DateFrom = dto.DateFrom,
                DateTo = dto.DateTo,
                Block = dto.Block,
                BlockReason = dto.BlockReason,
                BlockName = dto.BlockName,
                BlockDate = dto.BlockDate,
                AccessGroup = dto.AccessGroup,
                UDF1 = dto.UDF1,
                UDF2 = dto.UDF2,
                UDF3 = dto.UDF3,
                UDF4 = dto.UDF4,
                UDF5 = dto.UDF5,
                UDF6 = dto.UDF6,
                UDF7 = dto.UDF7,
                UDF8 = dto.UDF8,
                UDF9 = dto.UDF9,
                UDF10 = dto.UDF10,
                UDF11 = dto.UDF11,
                UDF12 = dto.UDF12,
                UDF13 = dto.UDF13,
                UDF14 = dto.UDF14,
                UDF15 = dto.UDF15,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            // Add only marks the entity for insertion; the row is written by the following
            // SaveChangesAsync.
            beasContext.RoutingHeaders.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // The mapping runs after the save, so the DTO reflects the entity as persisted.
            return RoutingHeaderMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task<RoutingHeaderDto> UpdateAsync(string itemCode, RoutingHeaderDto dto, string currentUser)
        {
            // This query is tracked, unlike GetByKeyAsync, so the assignments below are detected
            // and written on save.
            RoutingHeaderDB? dbEntity = await beasContext.RoutingHeaders
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode);

            if (dbEntity is null)
                throw new KeyNotFoundException($"RoutingHeader with ItemCode '{itemCode}' not found.");

            // Update mutable fields (ItemCode is PK, so we exclude it from updates to avoid PK changes)
            dbEntity.ForItemCode = dto.ForItemCode;
            // Every field is overwritten with the DTO value, including nulls, so a partial DTO
            // clears the fields it leaves empty.
            dbEntity.MatchCode = dto.MatchCode;
            dbEntity.Type = dto.Type;
            dbEntity.Description = dto.Description;
            dbEntity.Remarks = dto.Remarks;
            dbEntity.ColorId = dto.ColorId;
            dbEntity.BitmapName = dto.BitmapName;
            dbEntity.RevisionLevel = dto.RevisionLevel;
            dbEntity.Version = dto.Version;
            dbEntity.Status = dto.Status;
            dbEntity.CanModify = dto.CanModify;
            dbEntity.Release = dto.Release;
            dbEntity.ReleasePersName = dto.ReleasePersName;
            dbEntity.ReleaseStationId = dto.ReleaseStationId;
            dbEntity.ReleaseDate = dto.ReleaseDate;
            dbEntity.DateFrom = dto.DateFrom;
            dbEntity.DateTo = dto.DateTo;
            dbEntity.Block = dto.Block;
            dbEntity.BlockReason = dto.BlockReason;
            dbEntity.BlockName = dto.BlockName;
            dbEntity.BlockDate = dto.BlockDate;
            dbEntity.AccessGroup = dto.AccessGroup;
            dbEntity.UDF1 = dto.UDF1;
            dbEntity.UDF2 = dto.UDF2;
            dbEntity.UDF3 = dto.UDF3;
            dbEntity.UDF4 = dto.UDF4;
            dbEntity.UDF5 = dto.UDF5;
            dbEntity.UDF6 = dto.UDF6;
            dbEntity.UDF7 = dto.UDF7;
            dbEntity.UDF8 = dto.UDF8;
            dbEntity.UDF9 = dto.UDF9;
            dbEntity.UDF10 = dto.UDF10;
            dbEntity.UDF11 = dto.UDF11;
            dbEntity.UDF12 = dto.UDF12;
            dbEntity.UDF13 = dto.UDF13;
            dbEntity.UDF14 = dto.UDF14;
            dbEntity.UDF15 = dto.UDF15;

            // Update audit fields
            dbEntity.ModifiedTimestamp = DateTime.Now;
            // CreatedTimestamp and CreatedUser are not touched, so the original creation audit is
            // kept.
            dbEntity.ModifiedUser = currentUser;

            // EF Core writes only the properties whose values changed on the tracked entity.
            await beasContext.SaveChangesAsync();

            return RoutingHeaderMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task DeleteAsync(string itemCode)
        {
            RoutingHeaderDB? dbEntity = await beasContext.RoutingHeaders
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode);

            if (dbEntity is null)
                throw new KeyNotFoundException($"RoutingHeader with ItemCode '{itemCode}' not found.");

            // Remove marks the tracked entity as deleted; the row disappears only when
            // SaveChangesAsync completes.
            beasContext.RoutingHeaders.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
