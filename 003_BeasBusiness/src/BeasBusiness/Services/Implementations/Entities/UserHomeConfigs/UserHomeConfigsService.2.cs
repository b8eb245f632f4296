/*
 * Keeps one home-screen configuration JSON per user, keyed by the trimmed user code. Reads go
 * through an untracked query and a compiled mapper. UpsertAsync updates the tracked row or adds a
 * new one, then saves once, and DeleteByUserAsync removes the row if present. Version is stored as
 * the caller passes it and is not compared with the stored value.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.UserHomeConfig;
using BeasBusiness.Models.UserHomeConfig;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.UserHomeConfigs
{
    /// <summary>
    /// Service implementation for UserHomeConfig entity.
    /// </summary>
    public class UserHomeConfigsService : IUserHomeConfigsRepository
    {
        private readonly BeasDbContext beasContext;

        public UserHomeConfigsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<UserHomeConfigDto?> GetByUserAsync(string userCode)
        {
            // Trimming here and in every other method keeps keys like " bob " and "bob" pointing
            // at the same row.
            string normalized = userCode.Trim();

            UserHomeConfigDB? dbEntity = await beasContext.UserHomeConfigs
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.UserCode == normalized);

            if (dbEntity == null)
            {
                return null;
            }

            return UserHomeConfigMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<UserHomeConfigDto> UpsertAsync(string userCode, string configJson, int version)
        {
            string normalized = userCode.Trim();

            UserHomeConfigDB? dbEntity = await beasContext.UserHomeConfigs
                .FirstOrDefaultAsync(x => x.UserCode == normalized);

            if (dbEntity != null)
            {
                dbEntity.ConfigJson = configJson;
                dbEntity.Version = version;
                // Timestamps are set in UTC on both the update and insert paths.
                dbEntity.ModifiedAt = DateTime.UtcNow;
            }
            else
            {
                dbEntity = new UserHomeConfigDB
                {
                    UserCode = normalized,
                    ConfigJson = configJson,
                    Version = version,
                    ModifiedAt = DateTime.UtcNow
                };
                beasContext.UserHomeConfigs.Add(dbEntity);
            }

            await beasContext.SaveChangesAsync();

            // Maps the tracked entity after saving, so the returned DTO carries the trimmed user
            // code and the new timestamp.
            return UserHomeConfigMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteByUserAsync(string userCode)
        {
            string normalized = userCode.Trim();

            UserHomeConfigDB? dbEntity = await beasContext.UserHomeConfigs
                .FirstOrDefaultAsync(x => x.UserCode == normalized);

            // A missing config is not an error; the delete simply does nothing and nothing is
            // saved.
            if (dbEntity == null)
            {
                return;
            }

            beasContext.UserHomeConfigs.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
