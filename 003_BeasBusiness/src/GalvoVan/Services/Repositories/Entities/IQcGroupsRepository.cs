using BeasBusiness.Models.QcGroup;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for the QC group catalog (BQC_O_GROUP). CRUD only.
/// </summary>
public interface IQcGroupsRepository
{
    /// <summary>
    /// Returns a composable query so that OData options can be applied on top of it.
    /// </summary>
    IQueryable<QcGroupDto> Get();
    Task<QcGroupDto> GetByKeyAsync(string code);
    /// <summary>
    /// Create and update both take the acting user, who is recorded on the changed row.
    /// </summary>
    Task<QcGroupDto> CreateAsync(QcGroupDto dto, string currentUser);
    Task<QcGroupDto> UpdateAsync(string code, QcGroupDto dto, string currentUser);
    Task DeleteAsync(string code);
}
