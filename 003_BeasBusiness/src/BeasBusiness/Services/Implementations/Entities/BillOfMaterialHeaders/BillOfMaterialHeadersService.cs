/*
 * Reads, creates, updates and deletes bill of material headers keyed by item code through the
 * injected database context. Reads use no tracking and run the mapper's expression in memory on
 * the loaded entity. Writes copy the DTO's fields onto the entity, stamp the current user and
 * local time, and save at once. Update and delete first load a tracked entity and throw
 * KeyNotFoundException when the item code is absent.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BillOfMaterialHeader;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BillOfMaterialHeaders
{
    public class BillOfMaterialHeadersService : IBillOfMaterialHeadersRepository
    {
        // Inject the database context
        private readonly BeasDbContext beasContext;
        public BillOfMaterialHeadersService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Matches the item code exactly, with no trimming, and returns null instead of throwing
        /// when nothing matches.
        /// </summary>
        public async Task<BillOfMaterialHeaderDto?> GetByKeyAsync(string itemCode)
        {
            BillOfMaterialHeaderDB? dbEntity = await beasContext.BillOfMaterialHeaders
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode);

            if (dbEntity is null)
                return null;

            // The mapper is an expression meant for query projection, so it is compiled here to
            // run on the entity already loaded; the compilation happens on every call.
            return BillOfMaterialHeaderMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        /// <summary>
        /// Only ItemCode is trimmed and the rest of the DTO is copied as given; a null dto.ItemCode
        /// makes Trim throw.
        /// </summary>
        public async Task<BillOfMaterialHeaderDto> CreateAsync(BillOfMaterialHeaderDto dto, string currentUser)
        {
            // Read once so that a new header gets identical created and modified timestamps.
            DateTime now = DateTime.Now;
            var dbEntity = new BillOfMaterialHeaderDB
            {
                ItemCode = dto.ItemCode.Trim(),
                Typ = dto.Typ,
                Description = dto.Description,
                ForItemCode = dto.ForItemCode,
                MatchCode = dto.MatchCode,
                Remarks = dto.Remarks,
                ColorId = dto.ColorId,
                BitmapName = dto.BitmapName,
                Znr = dto.Znr,
                RoutingId = dto.RoutingId,
                Version = dto.Version,
                RevisionLevel = dto.RevisionLevel,
                Status = dto.Status,
                Release = dto.Release,
                CanModify = dto.CanModify,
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
                ModifiedUser = currentUser,
            };

            beasContext.BillOfMaterialHeaders.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // Maps the entity as it stands after saving, so the result includes any values set
            // while SaveChangesAsync ran.
            return BillOfMaterialHeaderMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        /// <summary>
        /// The header is found by the itemCode argument and dto.ItemCode is ignored, so this method
        /// cannot change the key. Created stamps stay as stored while the modified stamps are
        /// refreshed. Although the return type is nullable, a missing header throws instead of
        /// returning null.
        /// </summary>
        public async Task<BillOfMaterialHeaderDto?> UpdateAsync(string itemCode, BillOfMaterialHeaderDto dto, string currentUser)
        {
            // Loaded with tracking so that the assignments below are detected and written by
            // SaveChangesAsync.
            BillOfMaterialHeaderDB? dbEntity = await beasContext.BillOfMaterialHeaders
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode);
            if (dbEntity is null)
                throw new KeyNotFoundException($"Bill of material header with ItemCode '{itemCode}' not found.");

            // Each listed field takes the DTO's value as it is, so callers must send the full
            // header; a field left at its default overwrites the stored value.
            dbEntity.Typ = dto.Typ;
            dbEntity.Description = dto.Description;
            dbEntity.ForItemCode = dto.ForItemCode;
            dbEntity.MatchCode = dto.MatchCode;
            dbEntity.Remarks = dto.Remarks;
            dbEntity.ColorId = dto.ColorId;
            dbEntity.BitmapName = dto.BitmapName;
            dbEntity.Znr = dto.Znr;
            dbEntity.RoutingId = dto.RoutingId;
            dbEntity.Version = dto.Version;
            dbEntity.RevisionLevel = dto.RevisionLevel;
            dbEntity.Status = dto.Status;
            dbEntity.Release = dto.Release;
            dbEntity.CanModify = dto.CanModify;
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
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return BillOfMaterialHeaderMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        /// <summary>
        /// An unknown item code throws KeyNotFoundException instead of the call quietly succeeding.
        /// </summary>
        public async Task DeleteAsync(string itemCode)
        {
            BillOfMaterialHeaderDB? dbEntity = await beasContext.BillOfMaterialHeaders
                .FirstOrDefaultAsync(x => x.ItemCode == itemCode);
            if (dbEntity is null)
                throw new KeyNotFoundException($"Bill of material header with ItemCode '{itemCode}' not found.");

            // Remove only marks the tracked entity; the row is deleted when SaveChangesAsync runs.
            beasContext.BillOfMaterialHeaders.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
