using BeasBusiness.Models.QcTemplate;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Contract for QC templates keyed by a string code.
/// </summary>
public interface IQcTemplatesRepository
{
    IQueryable<QcTemplateDto> Get();
    Task<QcTemplateDto?> GetByKeyAsync(string code);
    Task<QcTemplateDto> CreateAsync(QcTemplateDto dto, string currentUser);
    Task<QcTemplateDto> UpdateAsync(string code, QcTemplateDto dto, string currentUser);
    /// <summary>
    /// Deletion takes only the code and no acting user.
    /// </summary>
    Task DeleteAsync(string code);

    // ── Usage queries (frontend only ever receives freshly resolved results) ──
    // The UDT QC_RULE QualificationQuery is SAP format string-interpolated
    // ("...%0..."), "TemplateCode" is only a placeholder in it. The client
    // batch-executes the reference processing's TemplateRules: values fulfilling
    // ANY qualification query ("|" semicolon joined), distinct — only the ValueX of
    // existing QC_ORUL rows counts as an active rule.
    Task<List<string>> GetRuleValuesAsync();
}
