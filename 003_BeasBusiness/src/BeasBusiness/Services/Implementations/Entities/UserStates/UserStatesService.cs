/*
 * Stores per-user JSON values under named keys, one row per trimmed user code and trimmed state
 * key. Reads are untracked and return null when the row is absent. The upsert edits or inserts and
 * then saves, and delete returns quietly when the row is missing.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.UserState;
using BeasBusiness.Models.UserState;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.UserStates
{
    public class UserStatesService : IUserStatesRepository
    {
        private readonly BeasDbContext beasContext;

        public UserStatesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<UserStateDto?> GetByUserAndKeyAsync(string userCode, string stateKey)
        {
            var normalized = userCode.Trim();
            var key = stateKey.Trim();

            var dbEntity = await this.beasContext.UserStates
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.UserCode == normalized && x.StateKey == key);

            if (dbEntity == null)
            {
                return null;
            }

            return UserStateMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        /// <summary>
        /// Last write wins: the given version replaces the stored one without any check, and
        /// ModifiedAt is set in UTC on both paths.
        /// </summary>
        public async Task<UserStateDto> UpsertAsync(string userCode, string stateKey, string valueJson, int version)
        {
            var normalized = userCode.Trim();
            var key = stateKey.Trim();

            // Loaded with tracking so the property changes below are saved without an explicit
            // Update call.
            var dbEntity = await this.beasContext.UserStates
                .FirstOrDefaultAsync(x => x.UserCode == normalized && x.StateKey == key);

            if (dbEntity != null)
            {
                dbEntity.ValueJson = valueJson;
                dbEntity.Version = version;
                dbEntity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                dbEntity = new UserStateDB
                {
                    UserCode = normalized,
                    StateKey = key,
                    ValueJson = valueJson,
                    Version = version,
                    ModifiedAt = DateTime.UtcNow,
                };
                this.beasContext.UserStates.Add(dbEntity);
            }

            await this.beasContext.SaveChangesAsync();

            // Returns the row as saved, so a new row comes back with any values the database
            // filled in.
            return UserStateMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteByUserAndKeyAsync(string userCode, string stateKey)
        {
            var normalized = userCode.Trim();
            var key = stateKey.Trim();

            var dbEntity = await this.beasContext.UserStates
                .FirstOrDefaultAsync(x => x.UserCode == normalized && x.StateKey == key);

            // A missing row is not an error, so calling delete twice for the same key has no
            // further effect.
            if (dbEntity == null)
            {
                return;
            }

            this.beasContext.UserStates.Remove(dbEntity);
            await this.beasContext.SaveChangesAsync();
        }
    }
}
