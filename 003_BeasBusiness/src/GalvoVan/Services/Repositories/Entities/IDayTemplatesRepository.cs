/*
 * Declares create, read, update and delete operations for day templates keyed by tagmusterId, with
 * DayTemplateDto as the exchange shape.
 */
using BeasBusiness.Models.ShiftDefinition;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository for day templates (<c>A_Tagmuster</c>).
/// </summary>
public interface IDayTemplatesRepository
{
    IQueryable<DayTemplateDto> Get();
    Task<DayTemplateDto?> GetByKeyAsync(string tagmusterId);
    /// <summary>
    /// Takes currentUser along with the DTO; Delete below does not.
    /// </summary>
    Task<DayTemplateDto> CreateAsync(DayTemplateDto dto, string currentUser);
    Task<DayTemplateDto> UpdateAsync(string tagmusterId, DayTemplateDto dto, string currentUser);
    Task DeleteAsync(string tagmusterId);
}
