using BeasBusiness.Models.QcReference;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Contract for QC references; reads are composable queries, writes stamp the acting user.
/// </summary>
public interface IQcReferencesRepository
{
    IQueryable<QcReferenceDto> Get();
    Task<QcReferenceDto?> GetByKeyAsync(int number);
    /// <summary>
    /// The returned DTO is the persisted state, so callers should use it rather than the one they
    /// passed in.
    /// </summary>
    Task<QcReferenceDto> CreateAsync(QcReferenceDto dto, string currentUser);
    Task<QcReferenceDto> UpdateAsync(int number, QcReferenceDto dto, string currentUser);
    /// <summary>
    /// Deletion takes no user, so nothing about who deleted is recorded through this contract.
    /// </summary>
    Task DeleteAsync(int number);

    /// <summary>
    /// Recomputes the <c>Rank</c> values of all soft-deleted persisted references
    /// for the reference group of <paramref name="itemCode"/> according to the
    /// configured sort rule — exactly like the SAP B1 UDT QC_OREF.
    /// </summary>
    Task RankAsync(string itemCode);

    /// <summary>
    /// Overwrites the processing order of the reference group of
    /// <paramref name="itemCode"/> with the given sequence (drag&amp;drop from the
    /// UI): each reference gets <c>Rank = position</c>, the active QC_OSET order
    /// switches to <c>Customer</c>. Only references of the group are accepted —
    /// a mismatch raises a validation error.
    /// </summary>
    Task ReorderAsync(string itemCode, IReadOnlyList<int> numbers);
}
