/*
 * Stores named JSON values per user, each row identified by the trimmed user code together with a
 * trimmed state key. GetByUserAndKeyAsync reads untracked and returns null when absent.
 * UpsertAsync overwrites value, version and timestamp on an existing row or inserts one, then
 * saves. DeleteByUserAndKeyAsync removes a match and silently returns when there is none. All
 * three normalize both key parts the same way, so a value written with padded keys is found by
 * unpadded ones.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.UserState;
using BeasBusiness.Models.UserState;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.UserStates
{
    /// <summary>
    /// Service implementation for UserState entity.
    /// </summary>
    public class UserStatesService : IUserStatesRepository
    {
        private readonly BeasDbContext beasContext;

        public UserStatesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<UserStateDto?> GetByUserAndKeyAsync(string userCode, string stateKey)
        {
            string normalized = userCode.Trim();
            string key = stateKey.Trim();

            // Untracked because the entity is only mapped to a DTO and never modified.
            UserStateDB? dbEntity = await beasContext.UserStates
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.UserCode == normalized && x.StateKey == key);

            if (dbEntity == null)
            {
                return null;
            }

            return UserStateMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<UserStateDto> UpsertAsync(string userCode, string stateKey, string valueJson, int version)
        {
            string normalized = userCode.Trim();
            string key = stateKey.Trim();

            // Must be tracked: the updates in the next branch reach the database only through this
            // context's change tracking on SaveChangesAsync.
            UserStateDB? dbEntity = await beasContext.UserStates
                .FirstOrDefaultAsync(x => x.UserCode == normalized && x.StateKey == key);

            if (dbEntity != null)
            {
                dbEntity.ValueJson = valueJson;
                // The caller's version is written as is, with no check against what is stored.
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
                    ModifiedAt = DateTime.UtcNow
                };
                beasContext.UserStates.Add(dbEntity);
            }

            await beasContext.SaveChangesAsync();

            return UserStateMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteByUserAndKeyAsync(string userCode, string stateKey)
        {
            string normalized = userCode.Trim();
            string key = stateKey.Trim();

            UserStateDB? dbEntity = await beasContext.UserStates
                .FirstOrDefaultAsync(x => x.UserCode == normalized && x.StateKey == key);

            // Nothing to remove, so the save is skipped.
            if (dbEntity == null)
            {
                return;
            }

            beasContext.UserStates.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
