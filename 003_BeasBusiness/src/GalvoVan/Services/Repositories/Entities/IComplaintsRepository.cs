/*
 * Complaints keyed by an int id: a queryable list, a lookup, and create and update taking the
 * current user, along with delete.
 */
using BeasBusiness.Models.Complaint;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IComplaintsRepository
{
  IQueryable<ComplaintDto> Get();
  Task<ComplaintDto?> GetByKeyAsync(int id);

  Task<ComplaintDto> CreateAsync(ComplaintDto dto, string currentUser);
  Task<ComplaintDto?> UpdateAsync(int id, ComplaintDto dto, string currentUser);

  /// <summary>
  /// Deletes a complaint.
  /// </summary>
  Task DeleteAsync(int id);
}
