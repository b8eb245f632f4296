/*
 * Reads, creates, updates and deletes downtime reasons stored as InterruptionReasonDB rows in
 * BeasDbContext.InterruptionReasons, converting each entity with the
 * DowntimeReasonMapper.FromDbToDto expression. Reads use untracked queries. Update and delete
 * first load a tracked entity and then save, and both throw KeyNotFoundException when the ID is
 * absent, whereas GetByKeyAsync returns null instead.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.DowntimeReason;
using BeasBusiness.Models.DowntimeReason;
using BeasBusiness.Models.InterruptionReason;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.DowntimeReasons
{
    public class DowntimeReasonsService : IDowntimeReasonsRepository
    {
        /// <summary>
        /// Returns a query rather than results, so callers can add filters, sorting or paging that
        /// run in the database together with the mapper projection.
        /// </summary>
        public IQueryable<DowntimeReasonDto> Get() => beasContext.InterruptionReasons.AsNoTracking().Select(DowntimeReasonMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public DowntimeReasonsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<DowntimeReasonDto?> GetByKeyAsync(string reasonId)
        {
            var dbEntity = await beasContext.InterruptionReasons.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ReasonId == reasonId);

            if (dbEntity == null)
            {
                return null;
            }

            // The mapper is an expression meant for queries; compiling it here lets it run on an
            // already loaded entity, and the compilation repeats on every call.
            return DowntimeReasonMapper.FromDbToDto.Compile()(dbEntity);
        }

        /// <summary>
        /// Only the ID is trimmed, so " R1 " is stored as "R1", while the other methods look the ID
        /// up exactly as passed. Missing AllowChanges and Active become "J", FilterBaseType becomes
        /// "all", and the two numeric flags become 0. One timestamp serves as both created and
        /// modified time, so the two match.
        /// </summary>
        public async Task<DowntimeReasonDto> CreateAsync(DowntimeReasonDto dto, string currentUser)
        {
            var now = DateTime.Now;

            var dbEntity = new InterruptionReasonDB
            {
                ReasonId = dto.ReasonId.Trim(),
                Description = dto.Description,
                AllowChanges = dto.AllowChanges ?? "J",
                Active = dto.Active ?? "J",
                FilterBaseType = dto.FilterBaseType ?? "all",
                FilterProductionType = dto.FilterProductionType,
                FilterResourceId = dto.FilterResourceId,
                FilterPersonId = dto.FilterPersonId,
                DontStopTimeCounter = dto.DontStopTimeCounter ?? 0,
                UDF1 = dto.Udf1,
                UDF2 = dto.Udf2,
                UDF3 = dto.Udf3,
                UDF4 = dto.Udf4,
                BitmapName = dto.BitmapName,
                CreateMaintenance = dto.CreateMaintenance ?? 0,
                Color = dto.Color,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.InterruptionReasons.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return DowntimeReasonMapper.FromDbToDto.Compile()(dbEntity);
        }

        /// <summary>
        /// Every editable field is copied as given, without the defaults CreateAsync applies, so a
        /// null in the DTO overwrites the stored value. The ID and the created fields stay
        /// unchanged. The query is tracked, so SaveChangesAsync picks up these assignments.
        /// </summary>
        public async Task<DowntimeReasonDto> UpdateAsync(string reasonId, DowntimeReasonDto dto, string currentUser)
        {
            var dbEntity = await beasContext.InterruptionReasons
                .FirstOrDefaultAsync(x => x.ReasonId == reasonId);

            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Downtime reason with ID '{reasonId}' not found.");
            }

            dbEntity.Description = dto.Description;
            dbEntity.AllowChanges = dto.AllowChanges;
            dbEntity.Active = dto.Active;
            dbEntity.FilterBaseType = dto.FilterBaseType;
            dbEntity.FilterProductionType = dto.FilterProductionType;
            dbEntity.FilterResourceId = dto.FilterResourceId;
            dbEntity.FilterPersonId = dto.FilterPersonId;
            dbEntity.DontStopTimeCounter = dto.DontStopTimeCounter;
            dbEntity.UDF1 = dto.Udf1;
            dbEntity.UDF2 = dto.Udf2;
            dbEntity.UDF3 = dto.Udf3;
            dbEntity.UDF4 = dto.Udf4;
            dbEntity.BitmapName = dto.BitmapName;
            dbEntity.CreateMaintenance = dto.CreateMaintenance;
            dbEntity.Color = dto.Color;
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return DowntimeReasonMapper.FromDbToDto.Compile()(dbEntity);
        }

        public async Task DeleteAsync(string reasonId)
        {
            var dbEntity = await beasContext.InterruptionReasons
                .FirstOrDefaultAsync(x => x.ReasonId == reasonId);

            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Downtime reason with ID '{reasonId}' not found.");
            }

            beasContext.InterruptionReasons.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
