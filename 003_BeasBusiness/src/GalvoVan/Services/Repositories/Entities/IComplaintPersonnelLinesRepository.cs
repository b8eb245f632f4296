/*
 * Complaint personnel lines keyed by complaint id and position id together: a queryable list, a
 * lookup, create and update taking the current user, and delete.
 */
using BeasBusiness.Models.Complaint.ComplaintPersonnelLine;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IComplaintPersonnelLinesRepository
{
  IQueryable<ComplaintPersonnelLineDto> Get();
  Task<ComplaintPersonnelLineDto?> GetByKeyAsync(int complaintId, int positionId);

  Task<ComplaintPersonnelLineDto> CreateAsync(ComplaintPersonnelLineDto dto, string currentUser);
  Task<ComplaintPersonnelLineDto?> UpdateAsync(int complaintId, int positionId, ComplaintPersonnelLineDto dto, string currentUser);
  Task DeleteAsync(int complaintId, int positionId);
}
