/*
 * Stores and retrieves per-user grid layout state as a JSON string, identified by a user code and
 * view id pair. Reads and deletes take that pair as one string, which ParseKey splits and trims.
 * UpsertAsync instead takes the two parts separately from the DTO and trims them itself. Each
 * write ends with one SaveChangesAsync on the shared context, and results are mapped to DTOs by
 * compiling the mapper expression.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.UserGridState;
using BeasBusiness.Models.UserGridState;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.UserGridStates
{
    /// <summary>
    /// Service implementation for UserGridState entity.
    /// </summary>
    public class UserGridStatesService : IUserGridStatesRepository
    {
        private readonly BeasDbContext beasContext;

        public UserGridStatesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<UserGridStateDto?> GetByKeyAsync(string code)
        {
            var (userCode, viewId) = ParseKey(code);

            // Read with no tracking because the row is only mapped and returned, never changed.
            UserGridStateDB? dbEntity = await beasContext.UserGridStates.AsNoTracking()
                .FirstOrDefaultAsync(x => x.UserCode == userCode && x.ViewId == viewId);

            if (dbEntity == null)
            {
                return null;
            }

            return UserGridStateMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<UserGridStateDto> UpsertAsync(UserGridStateDto dto)
        {
            string userCode = dto.UserCode.Trim();
            string viewId = dto.ViewId.Trim();

            // Loaded with tracking so that changing the fields below is written by
            // SaveChangesAsync.
            UserGridStateDB? dbEntity = await beasContext.UserGridStates
                .FirstOrDefaultAsync(x => x.UserCode == userCode && x.ViewId == viewId);

            if (dbEntity != null)
            {
                dbEntity.StateJson = dto.StateJson;
                dbEntity.ModifiedTimestamp = DateTime.UtcNow;
            }
            else
            {
                dbEntity = new UserGridStateDB
                {
                    UserCode = userCode,
                    ViewId = viewId,
                    StateJson = dto.StateJson,
                    ModifiedTimestamp = DateTime.UtcNow
                };
                beasContext.UserGridStates.Add(dbEntity);
            }

            await beasContext.SaveChangesAsync();

            return UserGridStateMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            var (userCode, viewId) = ParseKey(code);

            UserGridStateDB? dbEntity = await beasContext.UserGridStates
                .FirstOrDefaultAsync(x => x.UserCode == userCode && x.ViewId == viewId);

            // Unlike a missing read, which returns null, a missing row here is an error for the
            // caller.
            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"UserGridState with key ({code}) not found.");
            }

            beasContext.UserGridStates.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        public async Task DeleteAllForUserAsync(string userCode)
        {
            // The user code is matched exactly as passed, without the trimming the other methods
            // apply; with no matching rows nothing is saved.
            List<UserGridStateDB> rows = await beasContext.UserGridStates
                .Where(x => x.UserCode == userCode)
                .ToListAsync();

            if (rows.Count > 0)
            {
                beasContext.UserGridStates.RemoveRange(rows);
                await beasContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Splits on the first '|' only and trims both parts: " alice | grid1 " gives ("alice",
        /// "grid1"), "a|b|c" gives ("a", "b|c"), and "alice" with no separator gives ("alice", "").
        /// A null code throws on IndexOf.
        /// </summary>
        private static (string userCode, string viewId) ParseKey(string code)
        {
            // Composite key sent as "userCode|viewId"
            int separatorIndex = code.IndexOf('|');
            if (separatorIndex >= 0)
            {
                return (code.Substring(0, separatorIndex).Trim(), code.Substring(separatorIndex + 1).Trim());
            }

            // Fallback: treat whole string as user code with empty viewId.
            return (code.Trim(), string.Empty);
        }
    }
}
