using GalvoVan.Models.BriletroJournal;
namespace GalvoVan.Services.Repositories.Entities;

/// <summary>
/// Repository for the Briletro journal (<c>AA_Journal</c>) — a JIT order register,
/// read-only from this connector.
/// </summary>
public interface IBriletroJournalsRepository
{
    /// <summary>
    /// Query only. This interface has no write members for the journal.
    /// </summary>
    IQueryable<BriletroJournalDto> Get();
    /// <summary>
    /// Returns null for an unknown docEntry.
    /// </summary>
    Task<BriletroJournalDto?> GetByKeyAsync(int docEntry);

    /// <summary>
    /// The change history for one journal entry.
    /// </summary>
    Task<BriletroJournalPriceHistoryDto?> GetPriceHistoryAsync(int docEntry);
}
