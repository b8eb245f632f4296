/*
 * Declares record operations for documents addressed by a scope (type plus identifier) and a
 * number within that scope. There is no IQueryable here, so reads go either through
 * GetByScopeAsync for a whole scope or through GetByKeyAsync for one entry.
 */
using BeasBusiness.Models.Document;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for documents (<c>X_Dokument</c>).
/// </summary>
public interface IDocumentsRepository
{
    Task<List<DocumentDto>> GetByScopeAsync(string type, string identifier);
    Task<DocumentDto?> GetByKeyAsync(string type, string identifier, int number);
    Task<DocumentDto> CreateAsync(DocumentDto dto, string currentUser);
    Task<DocumentDto> UpdateAsync(string type, string identifier, int number, DocumentDto dto, string currentUser);
    Task DeleteAsync(string type, string identifier, int number);
}
