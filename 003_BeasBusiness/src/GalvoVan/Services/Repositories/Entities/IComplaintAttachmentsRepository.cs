/*
 * Complaint attachments keyed by complaint id and position id together: a queryable list, a
 * lookup, create and update taking the current user, and delete.
 */
using BeasBusiness.Models.Complaint.ComplaintAttachment;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IComplaintAttachmentsRepository
{
  IQueryable<ComplaintAttachmentDto> Get();
  Task<ComplaintAttachmentDto?> GetByKeyAsync(int complaintId, int positionId);

  Task<ComplaintAttachmentDto> CreateAsync(ComplaintAttachmentDto dto, string currentUser);
  Task<ComplaintAttachmentDto?> UpdateAsync(int complaintId, int positionId, ComplaintAttachmentDto dto, string currentUser);
  Task DeleteAsync(int complaintId, int positionId);
}
