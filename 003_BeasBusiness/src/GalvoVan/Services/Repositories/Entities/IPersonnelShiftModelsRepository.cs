/*
 * Declares shift model rows for a person, keyed by persId and a vonDatum date. The query is
 * already scoped to one persId, and create and update take the acting user.
 */
using BeasBusiness.Models.Personnel;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPersonnelShiftModelsRepository
{
    IQueryable<PersonnelShiftModelDto> Get(string persId);
    Task<PersonnelShiftModelDto?> GetByKeyAsync(string persId, DateTime vonDatum);
    Task<PersonnelShiftModelDto> CreateAsync(PersonnelShiftModelDto dto, string currentUser);
    Task<PersonnelShiftModelDto> UpdateAsync(string persId, DateTime vonDatum, PersonnelShiftModelDto dto, string currentUser);
    Task DeleteAsync(string persId, DateTime vonDatum);
}
