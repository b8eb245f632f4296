/*
 * Creates, updates, deletes and reads the origin lines of a complaint, keyed by complaint id and
 * position. Before a create or update, the parent complaint's kind is read, which throws if the
 * complaint is missing. The line's origin code must then be flagged as applicable to that kind in
 * ComplaintOrigins. After that, the flow is map, stage, and let TouchComplaintAsync save the line
 * together with the parent's modified stamp. The stored row is then re-read through the untracked
 * Get projection.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Complaint.ComplaintOriginLine;
using BeasBusiness.Models.Complaint;
using BeasBusiness.Models.Complaint.ComplaintOriginLine;
using BeasBusiness.Models.ComplaintOrigin;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Complaints.ComplaintOriginLines;

public partial class ComplaintOriginLinesService : IComplaintOriginLinesRepository
{
    /// <summary>
    /// This is an untracked DTO projection used for all reads, including the re-read after each
    /// write.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Complaint.ComplaintOriginLine.ComplaintOriginLineDto> Get() => beasContext.ComplaintOriginLines.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Complaint.ComplaintOriginLine.ComplaintOriginLineMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public ComplaintOriginLinesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public Task<ComplaintOriginLineDto?> GetByKeyAsync(int complaintId, int positionId) =>
        Get().FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);

    public async Task<ComplaintOriginLineDto> CreateAsync(ComplaintOriginLineDto dto, string currentUser)
    {
        ComplaintOriginLineDomain domain = ComplaintOriginLineMapper.FromDtoToDomain(dto);
        domain.Validate();

        // GetComplaintKindAsync throws when the complaint does not exist, so it also serves as the
        // existence check before a position is assigned.
        int kind = await GetComplaintKindAsync(domain.ComplaintId);
        await EnsureComplaintOriginIsApplicableAsync(domain.ComplaintOriginCode, kind);

        // The position is the highest existing position for this complaint plus one, or 1 when the
        // complaint has no lines; any PositionId in the DTO is overwritten.
        domain.PositionId = await NextPositionIdAsync(domain.ComplaintId);

        ComplaintOriginLineDB db = ComplaintOriginLineMapper.FromDomainToDb(domain);
        beasContext.ComplaintOriginLines.Add(db);
        // Add is only staged, and the save inside TouchComplaintAsync commits the line and the
        // parent stamp together.
        await TouchComplaintAsync(domain.ComplaintId, currentUser);

        return await Get()
            .FirstAsync(x => x.ComplaintId == db.ComplaintId && x.PositionId == db.PositionId);
    }

    public async Task<ComplaintOriginLineDto> UpdateAsync(int complaintId, int positionId, ComplaintOriginLineDto dto, string currentUser)
    {
        ComplaintOriginLineDB db = await beasContext.ComplaintOriginLines
                                       .FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId)
                                   ?? throw new EntityNotFoundException("COMPLAINT_ORIGIN_LINE", complaintId, positionId);

        // The keys from the arguments override the DTO so that validation and mapping see the
        // stored key.
        dto.ComplaintId = complaintId;
        dto.PositionId = positionId;
        ComplaintOriginLineDomain domain = ComplaintOriginLineMapper.FromDtoToDomain(dto);
        domain.Validate();

        // The origin check is repeated because an update may change the code, and the kind is
        // always re-read from the stored complaint.
        int kind = await GetComplaintKindAsync(complaintId);
        await EnsureComplaintOriginIsApplicableAsync(domain.ComplaintOriginCode, kind);

        ComplaintOriginLineDB incoming = ComplaintOriginLineMapper.FromDomainToDb(domain);
        // Only the editable columns are copied, so the key columns on the tracked row stay as
        // stored.
        db.ComplaintOriginCode = incoming.ComplaintOriginCode;
        db.InfoText = incoming.InfoText;
        db.SharePercent = incoming.SharePercent;
        db.Udf1 = incoming.Udf1;
        db.Udf2 = incoming.Udf2;
        db.Udf3 = incoming.Udf3;
        db.Udf4 = incoming.Udf4;
        await TouchComplaintAsync(complaintId, currentUser);

        return await Get().FirstAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId);
    }

    public async Task DeleteAsync(int complaintId, int positionId)
    {
        ComplaintOriginLineDB db = await beasContext.ComplaintOriginLines
                                       .FirstOrDefaultAsync(x => x.ComplaintId == complaintId && x.PositionId == positionId)
                                   ?? throw new EntityNotFoundException("COMPLAINT_ORIGIN_LINE", complaintId, positionId);
        // Delete runs no origin check and does not stamp the parent complaint.
        beasContext.ComplaintOriginLines.Remove(db);
        await beasContext.SaveChangesAsync();
    }

    private async Task<int> GetComplaintKindAsync(int complaintId)
    {
        ComplaintDB complaint = await beasContext.Complaints
                                    .AsNoTracking()
                                    .FirstOrDefaultAsync(x => x.Id == complaintId)
                                ?? throw new EntityNotFoundException("COMPLAINT", complaintId);
        // A NULL kind becomes 0, which matches no case in the origin check, so such a complaint
        // accepts no origin at all.
        return complaint.Kind.GetValueOrDefault();
    }

    private async Task EnsureComplaintOriginIsApplicableAsync(string complaintOriginCode, int kind)
    {
        // A null code becomes empty, and both sides are trimmed, so " AB " matches a stored "AB
        // ".
        string trimmedCode = (complaintOriginCode ?? string.Empty).Trim();

        // Load as nullable flags. 1 = applicable, anything else (0 or NULL) = not applicable.
        ComplaintOriginFlags? origin = await beasContext.ComplaintOrigins
            .AsNoTracking()
            .Where(x => x.Code.Trim() == trimmedCode)
            .Select(x => new ComplaintOriginFlags
            {
                ForSales = x.ForSales,
                ForPurchase = x.ForPurchase,
                ForInternal = x.ForInternal,
            })
            .FirstOrDefaultAsync();

        // An unknown code raises a field-validation error, which is distinct from the
        // InvalidOperationException thrown for a known code that is not applicable.
        if (origin is null)
            throw FieldValidationException.ReferenceNotFound(
                "ComplaintOrigin",
                "COMPLAINT_ORIGIN",
                trimmedCode);

        // Kinds 1, 2 and 3 select the sales, purchase and internal flag; for example, kind 2 with
        // ForPurchase NULL gives null and is rejected.
        int? allowed = kind switch
        {
            1 => origin.ForSales,
            2 => origin.ForPurchase,
            3 => origin.ForInternal,
            _ => null,
        };

        // Only a flag of exactly 1 passes, while 0, NULL, any other number, or an unknown kind all
        // reject.
        if (allowed != 1)
            throw new InvalidOperationException(
                $"Complaint Origin '{trimmedCode}' is not applicable to a {DescribeKind(kind)} complaint.");
    }

    /// <summary>
    /// This projection target holds just the three flags, so the full origin row is never loaded.
    /// </summary>
    private sealed class ComplaintOriginFlags
    {
        public int? ForSales { get; init; }
        public int? ForPurchase { get; init; }
        public int? ForInternal { get; init; }
    }

    /// <summary>
    /// The kind is named through ComplaintKind when the number is a defined member of it, and
    /// otherwise the text "kind-less" is used.
    /// </summary>
    private static string DescribeKind(int kind) =>
        Enum.IsDefined(typeof(ComplaintKind), kind) ? ((ComplaintKind)kind).ToString() : "kind-less";

    private async Task<int> NextPositionIdAsync(int complaintId)
    {
        int? maxPositionId = await beasContext.ComplaintOriginLines
            .Where(x => x.ComplaintId == complaintId)
            .Select(x => (int?)x.PositionId)
            .MaxAsync();
        return (maxPositionId ?? 0) + 1;
    }

    private async Task TouchComplaintAsync(int complaintId, string currentUser)
    {
        // The complaint is loaded tracked so the stamp is saved; a missing complaint is skipped,
        // but the save still commits whatever is staged.
        ComplaintDB? complaint = await beasContext.Complaints.FirstOrDefaultAsync(x => x.Id == complaintId);
        if (complaint is not null)
        {
            complaint.ModifiedTimestamp = DateTime.Now;
            complaint.ModifiedUser = currentUser;
        }

        await beasContext.SaveChangesAsync();
    }
}
