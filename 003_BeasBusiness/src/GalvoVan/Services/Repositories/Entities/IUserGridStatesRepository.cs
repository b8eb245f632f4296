using BeasBusiness.Models.UserGridState;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Contract for saved grid states keyed by string code. A single upsert replaces create and update,
/// and a bulk delete removes every state of one user code.
/// </summary>
public interface IUserGridStatesRepository {
    IQueryable<UserGridStateDto> Get();
    Task<UserGridStateDto> GetByKeyAsync(string code);
    Task<UserGridStateDto> UpsertAsync(UserGridStateDto dto);
    Task DeleteAsync(string code);
    Task DeleteAllForUserAsync(string userCode);
}
