/*
 * Keeps at most one home-page configuration per user, matched by the trimmed user code, with get,
 * upsert and delete operations. Get reads untracked and returns null when no configuration exists,
 * and deleting a missing one returns without error.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.UserHomeConfig;
using BeasBusiness.Models.UserHomeConfig;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.UserHomeConfigs
{
    public class UserHomeConfigsService : IUserHomeConfigsRepository
    {
        private readonly BeasDbContext beasContext;

        public UserHomeConfigsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<UserHomeConfigDto?> GetByUserAsync(string userCode)
        {
            var normalized = userCode.Trim();

            var dbEntity = await this.beasContext.UserHomeConfigs
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.UserCode == normalized);

            if (dbEntity == null)
            {
                return null;
            }

            return UserHomeConfigMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        /// <summary>
        /// Overwrites the JSON and the version with the values passed, without comparing against
        /// the stored version, and stamps the time in UTC; a new row is inserted when the user has
        /// none.
        /// </summary>
        public async Task<UserHomeConfigDto> UpsertAsync(string userCode, string configJson, int version)
        {
            var normalized = userCode.Trim();

            // Loaded with tracking so the assignments below are saved without an explicit Update
            // call.
            var dbEntity = await this.beasContext.UserHomeConfigs
                .FirstOrDefaultAsync(x => x.UserCode == normalized);

            if (dbEntity != null)
            {
                dbEntity.ConfigJson = configJson;
                dbEntity.Version = version;
                dbEntity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                dbEntity = new UserHomeConfigDB
                {
                    UserCode = normalized,
                    ConfigJson = configJson,
                    Version = version,
                    ModifiedAt = DateTime.UtcNow,
                };
                this.beasContext.UserHomeConfigs.Add(dbEntity);
            }

            await this.beasContext.SaveChangesAsync();

            // Maps the saved row, compiling the mapper expression for this one conversion.
            return UserHomeConfigMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteByUserAsync(string userCode)
        {
            var normalized = userCode.Trim();

            var dbEntity = await this.beasContext.UserHomeConfigs
                .FirstOrDefaultAsync(x => x.UserCode == normalized);

            if (dbEntity == null)
            {
                return;
            }

            this.beasContext.UserHomeConfigs.Remove(dbEntity);
            await this.beasContext.SaveChangesAsync();
        }
    }
}
