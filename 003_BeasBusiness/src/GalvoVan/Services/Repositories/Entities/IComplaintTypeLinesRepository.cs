/*
 * Complaint type lines keyed by complaint id and position id together: a queryable list, a lookup,
 * create and update taking the current user, and delete.
 */
using BeasBusiness.Models.Complaint.ComplaintTypeLine;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IComplaintTypeLinesRepository
{
  IQueryable<ComplaintTypeLineDto> Get();
  Task<ComplaintTypeLineDto?> GetByKeyAsync(int complaintId, int positionId);

  Task<ComplaintTypeLineDto> CreateAsync(ComplaintTypeLineDto dto, string currentUser);
  Task<ComplaintTypeLineDto?> UpdateAsync(int complaintId, int positionId, ComplaintTypeLineDto dto, string currentUser);
  Task DeleteAsync(int complaintId, int positionId);
}
