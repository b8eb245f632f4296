using BeasBusiness.Models.BeasJournal;
namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for the Beas journal (<c>AA_Journal</c>) — a JIT order register,
/// read-only from this connector.
/// </summary>
public interface IBeasJournalsRepository
{
    /// <summary>
    /// Query only. This interface has no write members for the journal.
    /// </summary>
    IQueryable<BeasJournalDto> Get();
    /// <summary>
    /// Returns null for an unknown docEntry.
    /// </summary>
    Task<BeasJournalDto?> GetByKeyAsync(int docEntry);

    /// <summary>
    /// The change history for one journal entry.
    /// </summary>
    Task<BeasJournalPriceHistoryDto?> GetPriceHistoryAsync(int docEntry);
}
