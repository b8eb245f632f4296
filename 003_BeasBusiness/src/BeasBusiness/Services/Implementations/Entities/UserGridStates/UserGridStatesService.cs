/*
 * Stores one JSON grid layout per user and view. Lookups and deletes take a single key of the form
 * user|view, which ParseKey splits, while the upsert reads the two codes from the DTO; either way
 * the codes are trimmed before matching. Reads are untracked and return null when no layout
 * exists, whereas deleting a missing layout throws.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.UserGridState;
using BeasBusiness.Models.UserGridState;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.UserGridStates
{
    public class UserGridStatesService : IUserGridStatesRepository
    {
        public IQueryable<global::BeasBusiness.Models.UserGridState.UserGridStateDto> Get() => beasContext.UserGridStates.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.UserGridState.UserGridStateMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;

        public UserGridStatesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<UserGridStateDto?> GetByKeyAsync(string code)
        {
            var (userCode, viewId) = ParseKey(code);

            var dbEntity = await this.beasContext.UserGridStates
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.UserCode == userCode && x.ViewId == viewId);

            if (dbEntity == null)
            {
                return null;
            }

            // Compiles the mapper expression on each call to convert the single loaded row in
            // memory.
            return UserGridStateMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        /// <summary>
        /// Updates the layout and the modified time when the user and view pair exists, otherwise
        /// inserts a new row; either way the time is UTC and the saved row is returned.
        /// </summary>
        public async Task<UserGridStateDto> UpsertAsync(UserGridStateDto dto)
        {
            var userCode = dto.UserCode.Trim();
            var viewId = dto.ViewId.Trim();

            var dbEntity = await this.beasContext.UserGridStates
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
                    ModifiedTimestamp = DateTime.UtcNow,
                };
                this.beasContext.UserGridStates.Add(dbEntity);
            }

            await this.beasContext.SaveChangesAsync();

            return UserGridStateMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            var (userCode, viewId) = ParseKey(code);

            var dbEntity = await this.beasContext.UserGridStates
                .FirstOrDefaultAsync(x => x.UserCode == userCode && x.ViewId == viewId);

            if (dbEntity == null)
            {
                // The error carries the key exactly as given, not its parsed parts.
                throw new EntityNotFoundException("GRID_VIEW", code);
            }

            this.beasContext.UserGridStates.Remove(dbEntity);
            await this.beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// userCode is matched as given, without trimming, and the save is skipped when there is
        /// nothing to delete.
        /// </summary>
        public async Task DeleteAllForUserAsync(string userCode)
        {
            var dbEntities = await this.beasContext.UserGridStates
                .Where(x => x.UserCode == userCode)
                .ToListAsync();

            if (dbEntities.Count > 0)
            {
                this.beasContext.UserGridStates.RemoveRange(dbEntities);
                await this.beasContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Splits at the first pipe and trims both parts: "ADMIN | orders" gives ("ADMIN",
        /// "orders") and "a|b|c" gives ("a", "b|c"). A key with no pipe gives the trimmed user code
        /// with an empty view id.
        /// </summary>
        private static (string UserCode, string ViewId) ParseKey(string code)
        {
            var pipeIndex = code.IndexOf('|');

            if (pipeIndex >= 0)
            {
                return (code[..pipeIndex].Trim(), code[(pipeIndex + 1)..].Trim());
            }

            return (code.Trim(), string.Empty);
        }
    }
}
