/*
 * Creates, updates, deletes and reads attachment rows of a complaint, each keyed by complaint id
 * plus a position number within that complaint. All reads go through Get, which projects untracked
 * rows to DTOs. Writes map the DTO to a domain object, validate it, map it to a database entity
 * and stage the change on the shared context. Create and update then call TouchComplaintAsync,
 * whose single SaveChangesAsync commits both the attachment change and the parent complaint's
 * modified stamp. The saved row is then re-read through Get, so the caller receives what the
 * database holds.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Complaint.ComplaintAttachment;
using BeasBusiness.Models.Complaint;
using BeasBusiness.Models.Complaint.ComplaintAttachment;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Complaints.ComplaintAttachments;

public partial class ComplaintAttachmentsService : IComplaintAttachmentsRepository
{
    /// <summary>
    /// Because this returns an IQueryable, filters that callers add run in the database, and
    /// entities read this way are not tracked by the context.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Complaint.ComplaintAttachment.ComplaintAttachmentDto> Get() => beasContext.ComplaintAttachments.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Complaint.ComplaintAttachment.ComplaintAttachmentMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public ComplaintAttachmentsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Yields null when no attachment has this complaint and position pair.
    /// </summary>
    public Task<ComplaintAttachmentDto?> GetByKeyAsync(int complaintId, int positionId) =>
        Get().FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);

    public async Task<ComplaintAttachmentDto> CreateAsync(ComplaintAttachmentDto dto, string currentUser)
    {
        ComplaintAttachmentDomain domain = ComplaintAttachmentMapper.FromDtoToDomain(dto);
        // Validation runs before any query, so invalid input fails without touching the database.
        domain.Validate();

        await EnsureComplaintExistsAsync(domain.ComplaintId);
        // The server always assigns the position and overwrites any PositionId in the DTO; for
        // example, existing positions 1, 2 and 5 give 6.
        domain.PositionId = await NextPositionIdAsync(domain.ComplaintId);

        // One captured time is used for both created and modified, so a new row shows identical
        // values.
        DateTime now = DateTime.Now;
        ComplaintAttachmentDB db = ComplaintAttachmentMapper.FromDomainToDb(domain);
        db.CreatedTimestamp = now;
        db.CreatedUser = currentUser;
        db.ModifiedTimestamp = now;
        db.ModifiedUser = currentUser;
        beasContext.ComplaintAttachments.Add(db);
        // Add only stages the row, and this call's save persists it together with the parent
        // stamp.
        await TouchComplaintAsync(domain.ComplaintId, currentUser);

        return await Get()
            .FirstAsync(x => x.ComplaintId == db.ComplaintId && x.PositionId == db.PositionId);
    }

    public async Task<ComplaintAttachmentDto> UpdateAsync(int complaintId, int positionId, ComplaintAttachmentDto dto, string currentUser)
    {
        ComplaintAttachmentDB db = await beasContext.ComplaintAttachments
                                       .FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId)
                                   ?? throw new EntityNotFoundException("COMPLAINT_ATTACHMENT", complaintId, positionId);

        // The keys from the arguments replace whatever the DTO carries, so validation and mapping
        // see the stored key.
        dto.ComplaintId = complaintId;
        dto.PositionId = positionId;
        ComplaintAttachmentDomain domain = ComplaintAttachmentMapper.FromDtoToDomain(dto);
        domain.Validate();

        ComplaintAttachmentDB incoming = ComplaintAttachmentMapper.FromDomainToDb(domain);
        // Only InfoText and Reference are copied onto the tracked row, so the keys and created
        // audit fields stay as stored.
        db.InfoText = incoming.InfoText;
        db.Reference = incoming.Reference;
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;
        await TouchComplaintAsync(complaintId, currentUser);

        return await Get().FirstAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);
    }

    public async Task DeleteAsync(int complaintId, int positionId)
    {
        ComplaintAttachmentDB db = await beasContext.ComplaintAttachments
                                       .FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId)
                                   ?? throw new EntityNotFoundException("COMPLAINT_ATTACHMENT", complaintId, positionId);
        // Delete saves directly and leaves the parent complaint's modified stamp unchanged.
        beasContext.ComplaintAttachments.Remove(db);
        await beasContext.SaveChangesAsync();
    }

    private async Task EnsureComplaintExistsAsync(int complaintId)
    {
        // AnyAsync tests existence without loading the complaint row.
        bool exists = await beasContext.Complaints.AsNoTracking().AnyAsync(x => x.Id == complaintId);
        if (!exists)
            throw new EntityNotFoundException("COMPLAINT", complaintId);
    }

    private async Task<int> NextPositionIdAsync(int complaintId)
    {
        // The cast to int? makes Max over zero rows return null instead of throwing, and null
        // becomes 0, so the first attachment gets position 1.
        int? maxPositionId = await beasContext.ComplaintAttachments
            .Where(x => x.ComplaintId == complaintId)
            .Select(x => (int?)x.PositionId)
            .MaxAsync();
        return (maxPositionId ?? 0) + 1;
    }

    private async Task TouchComplaintAsync(int complaintId, string currentUser)
    {
        // The complaint is loaded tracked so that the stamp is saved; a missing complaint is
        // skipped, but the save still runs and commits any staged changes.
        ComplaintDB? complaint = await beasContext.Complaints.FirstOrDefaultAsync(x => x.Id == complaintId);
        if (complaint is not null)
        {
            complaint.ModifiedTimestamp = DateTime.Now;
            complaint.ModifiedUser = currentUser;
        }

        await beasContext.SaveChangesAsync();
    }
}
