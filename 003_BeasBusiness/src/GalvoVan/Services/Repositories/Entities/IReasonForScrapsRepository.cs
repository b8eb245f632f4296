using BeasBusiness.Models.ReasonForScrap;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for reasons for scrap (Ausschussgründe, table BQC_O_AUSSR).
/// Manages the catalog of scrap reason codes.
/// </summary>
public interface IReasonForScrapsRepository
{
    /// <summary>
    /// Scrap reasons are identified by scrapId for lookup, update and delete.
    /// </summary>
    IQueryable<ReasonForScrapDto> Get();
    Task<ReasonForScrapDto> GetByKeyAsync(string scrapId);
    Task<ReasonForScrapDto> CreateAsync(ReasonForScrapDto dto, string currentUser);
    Task<ReasonForScrapDto> UpdateAsync(string scrapId, ReasonForScrapDto dto, string currentUser);
    Task DeleteAsync(string scrapId);
}
