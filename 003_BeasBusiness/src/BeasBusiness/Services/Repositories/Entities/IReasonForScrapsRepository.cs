/*
 * CRUD contract for reasons for scrap keyed by a scrap ID string; create and update receive the
 * acting user, while deletion takes only the key.
 */
using BeasBusiness.Models.ReasonForScrap;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IReasonForScrapsRepository
{
    IQueryable<ReasonForScrapDto> Get();
    Task<ReasonForScrapDto?> GetByKeyAsync(string scrapId);
    Task<ReasonForScrapDto> CreateAsync(ReasonForScrapDto dto, string currentUser);
    Task<ReasonForScrapDto> UpdateAsync(string scrapId, ReasonForScrapDto dto, string currentUser);
    Task DeleteAsync(string scrapId);
}
