/*
 * Complaint types keyed by a string code: a queryable list, a lookup, create and update taking the
 * current user, and delete.
 */
using BeasBusiness.Models.ComplaintType;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IComplaintTypesRepository
{
  IQueryable<ComplaintTypeDto> Get();
  Task<ComplaintTypeDto?> GetByKeyAsync(string code);

  Task<ComplaintTypeDto> CreateAsync(ComplaintTypeDto dto, string currentUser);
  Task<ComplaintTypeDto?> UpdateAsync(string code, ComplaintTypeDto dto, string currentUser);
  Task DeleteAsync(string code);
}
