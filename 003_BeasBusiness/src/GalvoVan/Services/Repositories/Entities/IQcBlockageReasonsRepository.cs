using BeasBusiness.Models.QcBlockageReason;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for QC blockage reason catalog (BQC_O_BLOREAS). Code-based
/// CRUD.
/// </summary>
public interface IQcBlockageReasonsRepository
{
    /// <summary>
    /// The query is composable, so callers can filter and page it before it is run.
    /// </summary>
    IQueryable<QcBlockageReasonDto> Get();
    Task<QcBlockageReasonDto> GetByKeyAsync(string code);
    /// <summary>
    /// The user passed in here is recorded on the write, and the same holds for update.
    /// </summary>
    Task<QcBlockageReasonDto> CreateAsync(QcBlockageReasonDto dto, string currentUser);
    Task<QcBlockageReasonDto> UpdateAsync(string code, QcBlockageReasonDto dto, string currentUser);
    Task DeleteAsync(string code);
}
