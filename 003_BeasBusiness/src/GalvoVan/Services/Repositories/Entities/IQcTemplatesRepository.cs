using BeasBusiness.Models.QcTemplate;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for QC templates (Prüfvorlage, BQC_O_SPVOR). Code-based CRUD.
/// </summary>
public interface IQcTemplatesRepository
{
    /// <summary>
    /// Composable query over the QC template catalog, which is keyed by code.
    /// </summary>
    IQueryable<QcTemplateDto> Get();
    Task<QcTemplateDto> GetByKeyAsync(string code);
    Task<QcTemplateDto> CreateAsync(QcTemplateDto dto, string currentUser);
    Task<QcTemplateDto> UpdateAsync(string code, QcTemplateDto dto, string currentUser);
    Task DeleteAsync(string code);
}
