/*
 * Returns BeasProtokollDto rows for a persId and runs a check for it that yields an integer. Both
 * calls accept an optional cancellation token.
 */
using BeasBusiness.Models.BeasProtokoll;
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelErrorsRepository
{
    Task<List<BeasProtokollDto>> GetByPersonAsync(string persId, CancellationToken cancellationToken = default);
    Task<int> CheckAsync(string persId, string currentUser, CancellationToken cancellationToken = default);
}
