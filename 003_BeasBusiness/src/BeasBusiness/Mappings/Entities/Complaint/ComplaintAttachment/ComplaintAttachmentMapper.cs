/*
 * Converts complaint attachments from database row to DTO, from DTO to domain object, and from
 * domain object back to database row. Only the DTO carries the created and modified audit fields,
 * and the domain step keeps just the complaint ID, position ID, info text and reference.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Complaint.ComplaintAttachment;

namespace BeasBusiness.Mappings.Entities.Complaint.ComplaintAttachment;

internal static class ComplaintAttachmentMapper
{
    /// <summary>
    /// An expression tree rather than a delegate, so a LINQ provider can translate it inside a
    /// query projection.
    /// </summary>
    public static readonly Expression<Func<ComplaintAttachmentDB, ComplaintAttachmentDto>> FromDbToDto =
        db => new()
        {
            ComplaintId = db.ComplaintId,
            PositionId = db.PositionId,
            InfoText = db.InfoText,
            Reference = db.Reference,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    public static ComplaintAttachmentDomain FromDtoToDomain(ComplaintAttachmentDto dto) =>
        new()
        {
            ComplaintId = dto.ComplaintId,
            PositionId = dto.PositionId,
            InfoText = dto.InfoText,
            Reference = dto.Reference
        };

    /// <summary>
    /// The audit fields are not set here and keep their default values on the returned row.
    /// </summary>
    public static ComplaintAttachmentDB FromDomainToDb(ComplaintAttachmentDomain domain) =>
        new()
        {
            ComplaintId = domain.ComplaintId,
            PositionId = domain.PositionId,
            InfoText = domain.InfoText,
            Reference = domain.Reference
        };
}
