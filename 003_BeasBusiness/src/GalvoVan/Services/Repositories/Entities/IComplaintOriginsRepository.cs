/*
 * Complaint origins keyed by a string code: a queryable list, a lookup, create and update taking
 * the current user, and delete.
 */
using BeasBusiness.Models.ComplaintOrigin;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IComplaintOriginsRepository
{
  IQueryable<ComplaintOriginDto> Get();
  Task<ComplaintOriginDto?> GetByKeyAsync(string code);

  Task<ComplaintOriginDto> CreateAsync(ComplaintOriginDto dto, string currentUser);
  Task<ComplaintOriginDto?> UpdateAsync(string code, ComplaintOriginDto dto, string currentUser);
  Task DeleteAsync(string code);
}
