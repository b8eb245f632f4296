/*
 * Manages attendance report headers keyed by trimmed report name: lookup, create, update and
 * delete. Create and update both map the DTO to a domain object, validate it and map it to a
 * database entity. Create adds that entity, while update copies selected fields onto the loaded
 * row. Delete refuses reports still used by personnel or working-time rules, then removes the
 * report and its lines in one save.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.AttendanceReport;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.AttendanceReports;

public class AttendanceReportsService : IAttendanceReportsRepository
{
    private readonly BeasDbContext beasContext;

    public AttendanceReportsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<AttendanceReportDto?> GetByKeyAsync(string reportName)
    {
        var trimmed = reportName.Trim();

        // The row is only mapped to a DTO, so it is not tracked. Returns null rather than throwing
        // when no trimmed name matches.
        var db = await beasContext.AttendanceReports
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.ReportName.Trim() == trimmed);

        return db is null ? null : AttendanceReportMapper.CompiledFromDbToDto(db);
    }

    public async Task<AttendanceReportDto> CreateAsync(AttendanceReportDto dto, string currentUser)
    {
        var trimmed = dto.ReportName.Trim();

        // The duplicate check compares trimmed names, so creating " R1" while "R1" exists throws
        // InvalidOperationException.
        var exists = await beasContext.AttendanceReports
            .AnyAsync(x => x.ReportName.Trim() == trimmed);
        if (exists)
            throw new InvalidOperationException($"Attendance Report '{trimmed}' already exists.");

        // Writes the trimmed name back into the caller's DTO, so the saved key carries no
        // surrounding spaces.
        dto.ReportName = trimmed;
        var domain = AttendanceReportMapper.FromDtoToDomain(dto);
        domain.Validate();

        // One timestamp fills both the created and modified fields, so a new row shows them equal.
        var now = DateTime.Now;
        var db = AttendanceReportMapper.FromDomainToDb(domain);
        db.CreatedTimestamp = now;
        db.CreatedUser = currentUser;
        db.ModifiedTimestamp = now;
        db.ModifiedUser = currentUser;

        beasContext.AttendanceReports.Add(db);
        await beasContext.SaveChangesAsync();

        // Maps from the saved entity rather than the input DTO, so the result reflects what was
        // persisted.
        return AttendanceReportMapper.CompiledFromDbToDto(db);
    }

    public async Task<AttendanceReportDto> UpdateAsync(string reportName, AttendanceReportDto dto, string currentUser)
    {
        var trimmed = reportName.Trim();

        // This query is tracked, so the fields assigned below are written by SaveChangesAsync.
        var db = await beasContext.AttendanceReports
            .FirstOrDefaultAsync(x => x.ReportName.Trim() == trimmed);
        if (db is null)
            throw new KeyNotFoundException($"Attendance Report '{trimmed}' not found.");

        // The key from the parameter replaces any name in the DTO, so an update cannot rename the
        // report.
        dto.ReportName = trimmed;
        var domain = AttendanceReportMapper.FromDtoToDomain(dto);
        domain.Validate();

        // Only these fields are copied; the name and the created user and timestamp keep their
        // stored values.
        var updated = AttendanceReportMapper.FromDomainToDb(domain);
        db.Description = updated.Description;
        db.ReportTitle = updated.ReportTitle;
        db.AdditionalTyp = updated.AdditionalTyp;
        db.WeekSum = updated.WeekSum;
        db.FootLine = updated.FootLine;
        db.AdditionalText1 = updated.AdditionalText1;
        db.AdditionalText2 = updated.AdditionalText2;
        db.AdditionalText3 = updated.AdditionalText3;
        db.PrintZoom = updated.PrintZoom;
        db.ModifiedTimestamp = DateTime.Now;
        db.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return AttendanceReportMapper.CompiledFromDbToDto(db);
    }

    public async Task DeleteAsync(string reportName)
    {
        var trimmed = reportName.Trim();

        var db = await beasContext.AttendanceReports
            .FirstOrDefaultAsync(x => x.ReportName.Trim() == trimmed);
        if (db is null)
            throw new KeyNotFoundException($"Attendance Report '{trimmed}' not found.");

        // Runs before any removal, so a referenced report throws and nothing is deleted.
        await EnsureNotReferencedAsync(trimmed);

        var lines = await beasContext.AttendanceReportLines
            .Where(l => l.ReportName.Trim() == trimmed)
            .ToListAsync();
        // Lines and report are removed in the same SaveChangesAsync, so both are saved together.
        beasContext.AttendanceReportLines.RemoveRange(lines);
        beasContext.AttendanceReports.Remove(db);

        await beasContext.SaveChangesAsync();
    }

    /// <summary>
    /// Expects a name that is already trimmed. Checks personnel first, then working-time rules, and
    /// both raise the same message.
    /// </summary>
    private async Task EnsureNotReferencedAsync(string reportName)
    {
        var referencedByPersonnel = await beasContext.Personnel
            .AsNoTracking()
            .AnyAsync(p => p.ReportName != null && p.ReportName.Trim() == reportName);
        if (referencedByPersonnel)
            throw new InvalidOperationException(
                $"Attendance Report '{reportName}' is referenced by Personnel or a Shift Model rule and cannot be deleted.");

        var referencedByRule = await beasContext.PersonnelRuleWorkingTimes
            .AsNoTracking()
            .AnyAsync(r => r.ReportName != null && r.ReportName.Trim() == reportName);
        if (referencedByRule)
            throw new InvalidOperationException(
                $"Attendance Report '{reportName}' is referenced by Personnel or a Shift Model rule and cannot be deleted.");
    }
}
