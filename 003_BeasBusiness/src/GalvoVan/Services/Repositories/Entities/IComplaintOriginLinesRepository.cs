/*
 * Complaint origin lines keyed by complaint id and position id together: a queryable list, a
 * lookup, create and update taking the current user, and delete.
 */
using BeasBusiness.Models.Complaint.ComplaintOriginLine;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IComplaintOriginLinesRepository
{
  IQueryable<ComplaintOriginLineDto> Get();
  Task<ComplaintOriginLineDto?> GetByKeyAsync(int complaintId, int positionId);

  Task<ComplaintOriginLineDto> CreateAsync(ComplaintOriginLineDto dto, string currentUser);
  Task<ComplaintOriginLineDto?> UpdateAsync(int complaintId, int positionId, ComplaintOriginLineDto dto, string currentUser);
  Task DeleteAsync(int complaintId, int positionId);
}
