/*
 * Declares reads and writes for personnel shift model entries.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelShiftModelsRepository
{
    IQueryable<PersonnelShiftModelDto> Get();

    /// <summary>
    /// A row is keyed by person id plus the vonDatum date, so one person can hold several entries
    /// with different dates.
    /// </summary>
    Task<PersonnelShiftModelDto?> GetByKeyAsync(string persId, DateTime vonDatum);

    Task<PersonnelShiftModelDto> CreateAsync(PersonnelShiftModelDto dto, string currentUser);

    Task<PersonnelShiftModelDto?> UpdateAsync(string persId, DateTime vonDatum, PersonnelShiftModelDto dto, string currentUser);

    Task DeleteAsync(string persId, DateTime vonDatum);
}
