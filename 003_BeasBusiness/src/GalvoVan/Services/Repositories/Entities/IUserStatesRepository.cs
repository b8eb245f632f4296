using BeasBusiness.Models.UserState;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Per-user state values keyed by user code plus state key, stored as JSON text with a version. The
/// lookup result is nullable.
/// </summary>
public interface IUserStatesRepository {
    Task<UserStateDto?> GetByUserAndKeyAsync(string userCode, string stateKey);
    Task<UserStateDto> UpsertAsync(string userCode, string stateKey, string valueJson, int version);
    Task DeleteByUserAndKeyAsync(string userCode, string stateKey);
}
