/*
 * Creates, reads, updates and deletes attendance reports keyed by report name, trimming both the
 * stored name and the given name on every comparison. Create and update both go DTO → domain
 * object (Validate) → database entity, then stamp the audit fields before saving. Delete first
 * checks that no personnel record or shift rule names the report, then removes its lines and the
 * report in one save.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using static BeasBusiness.Mappings.Entities.AttendanceReport.AttendanceReportMapper;

namespace BeasBusiness.Services.Implementations.Entities.AttendanceReports;

public class AttendanceReportsService(BeasDbContext beasContext) : IAttendanceReportsRepository
{
    /// <summary>
    /// The mapper expression is composed into the query, so the DTO projection happens as part of
    /// the query rather than on loaded entities.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.AttendanceReport.AttendanceReportDto> Get() => beasContext.AttendanceReports.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.AttendanceReport.AttendanceReportMapper.FromDbToDto);
    /// <summary>
    /// Loads the entity untracked and maps it in memory with the compiled mapper; returns null when
    /// no trimmed name matches.
    /// </summary>
    public async Task<AttendanceReportDto?> GetByKeyAsync(string reportName)
    {
        var trimmed = reportName.Trim();

        var db = await beasContext.AttendanceReports
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ReportName.Trim() == trimmed);

        return db is null ? null : CompiledFromDbToDto(db);
    }

    public async Task<AttendanceReportDto> CreateAsync(AttendanceReportDto dto, string currentUser)
    {
        var trimmed = dto.ReportName.Trim();

        var exists = await beasContext.AttendanceReports
            .AnyAsync(x => x.ReportName.Trim() == trimmed);
        // The duplicate check uses trimmed names, so a stored "WEEK  " conflicts with a new "
        // WEEK".
        if (exists)
            throw new AlreadyExistsException("ATTENDANCE_REPORT", new object[] { trimmed });

        // The trimmed name becomes the stored key.
        dto.ReportName = trimmed;

        var domain = FromDtoToDomain(dto);
        // If validation throws, nothing has been added to the context yet.
        domain.Validate();

        // One shared timestamp makes created and modified equal on a new row.
        var now = DateTime.Now;

        var db = FromDomainToDb(domain);
        db.CreatedTimestamp  = now;
        db.CreatedUser       = currentUser;
        db.ModifiedTimestamp = now;
        db.ModifiedUser      = currentUser;

        beasContext.AttendanceReports.Add(db);
        await beasContext.SaveChangesAsync();

        return CompiledFromDbToDto(db);
    }

    /// <summary>
    /// Loaded with tracking, so the property assignments below are written by SaveChangesAsync.
    /// </summary>
    public async Task<AttendanceReportDto> UpdateAsync(string reportName, AttendanceReportDto dto, string currentUser)
    {
        var trimmed = reportName.Trim();

        var existing = await beasContext.AttendanceReports
            .FirstOrDefaultAsync(x => x.ReportName.Trim() == trimmed);

        if (existing is null)
            throw new EntityNotFoundException("ATTENDANCE_REPORT", new object[] { trimmed });

        // The DTO's own name is replaced by the route key, so an update can never rename a report.
        dto.ReportName = trimmed;

        var domain = FromDtoToDomain(dto);
        domain.Validate();

        // This entity is never attached and only supplies values to copy.
        var updated = FromDomainToDb(domain);

        // ReportName is the key and is already equal to `trimmed` (checked above in
        // the FirstOrDefault filter). Everything else is a normal patch.
        existing.Description     = updated.Description;
        existing.ReportTitle     = updated.ReportTitle;
        existing.AdditionalTyp   = updated.AdditionalTyp;
        existing.WeekSum         = updated.WeekSum;
        existing.FootLine        = updated.FootLine;
        existing.AdditionalText1 = updated.AdditionalText1;
        existing.AdditionalText2 = updated.AdditionalText2;
        existing.AdditionalText3 = updated.AdditionalText3;
        existing.PrintZoom       = updated.PrintZoom;

        // Created fields stay as stored; only the modified stamp changes.
        existing.ModifiedTimestamp = DateTime.Now;
        existing.ModifiedUser      = currentUser;

        await beasContext.SaveChangesAsync();

        return CompiledFromDbToDto(existing);
    }

    public async Task DeleteAsync(string reportName)
    {
        var trimmed = reportName.Trim();

        var existing = await beasContext.AttendanceReports
            .FirstOrDefaultAsync(x => x.ReportName.Trim() == trimmed);

        if (existing is null)
            throw new EntityNotFoundException("ATTENDANCE_REPORT", new object[] { trimmed });

        // Deletion is blocked while the report is referenced by any personnel
        // record or any personnel shift model.
        await EnsureNotReferencedAsync(trimmed);

        // The report's lines are removed together with the report.
        var lines = await beasContext.AttendanceReportLines
            .Where(l => l.ReportName.Trim() == trimmed)
            .ToListAsync();

        // Lines and report are removed in the same SaveChangesAsync call.
        beasContext.AttendanceReportLines.RemoveRange(lines);
        beasContext.AttendanceReports.Remove(existing);
        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Rows with a null ReportName never count as references. The exception lists both referencing
    /// kinds whichever one matched.
    /// </summary>
    private async Task EnsureNotReferencedAsync(string reportName)
    {
        var refPerson = await beasContext.Personnel
            .AsNoTracking()
            .AnyAsync(p => p.ReportName != null && p.ReportName.Trim() == reportName);

        // Short-circuits: the shift rule query runs only when no personnel record matched.
        var refShift = !refPerson && await beasContext.PersonnelRuleWorkingTimes
            .AsNoTracking()
            .AnyAsync(r => r.ReportName != null && r.ReportName.Trim() == reportName);

        if (refPerson || refShift)
            throw new EntityInUseException(
                "ATTENDANCE_REPORT",
                new object[] { reportName },
                new[] { "PERSONNEL", "PERSONNEL_SHIFT_MODEL" });
    }
}
