/*
 * Per-user home configuration, held as a JSON string with a version number. The lookup result is
 * nullable, and delete works by user code.
 */
using BeasBusiness.Models.UserHomeConfig;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IUserHomeConfigsRepository {
    Task<UserHomeConfigDto?> GetByUserAsync(string userCode);
    Task<UserHomeConfigDto> UpsertAsync(string userCode, string configJson, int version);
    Task DeleteByUserAsync(string userCode);
}
