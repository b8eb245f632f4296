/*
 * Reads and rewrites the ordered line set of one attendance report, keyed by report name. Both
 * methods trim the given name and compare it with trimmed stored names, so " R1 " and "R1" address
 * the same report. ReplaceAsync saves its removals and additions in one SaveChangesAsync call,
 * then calls GetByReportAsync to return what was stored.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.AttendanceReport;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.AttendanceReports;

public class AttendanceReportLinesService : IAttendanceReportLinesRepository
{
    private readonly BeasDbContext beasContext;

    public AttendanceReportLinesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<List<AttendanceReportLineDto>> GetByReportAsync(string reportName)
    {
        var trimmed = reportName.Trim();

        // No tracking is needed because the rows are only mapped to DTOs. Ordering by LineNumber
        // hands the caller the lines in their saved sequence.
        var lines = await beasContext.AttendanceReportLines
            .AsNoTracking()
            .Where(l => l.ReportName.Trim() == trimmed)
            .OrderBy(l => l.LineNumber)
            .ToListAsync();

        return lines.Select(AttendanceReportLineMapper.ToDto).ToList();
    }

    // Delete-all-then-insert. Validates every line up-front, then replaces wholesale so the
    // saved set always has consecutive LineNumbers (no gaps left from reordering/deletion).
    public async Task<List<AttendanceReportLineDto>> ReplaceAsync(
        string reportName,
        IReadOnlyList<AttendanceReportLineDto> lines)
    {
        var trimmed = reportName.Trim();

        // An unknown report throws KeyNotFoundException before any line is validated or touched.
        var reportExists = await beasContext.AttendanceReports
            .AnyAsync(r => r.ReportName.Trim() == trimmed);
        if (!reportExists)
            throw new KeyNotFoundException($"Attendance Report '{trimmed}' not found.");

        // Every line is validated before anything is removed, so one invalid line throws and
        // leaves the stored lines as they were.
        foreach (var dto in lines)
        {
            AttendanceReportLineMapper.FromDtoToDomain(dto).Validate();
        }

        var existing = await beasContext.AttendanceReportLines
            .Where(l => l.ReportName.Trim() == trimmed)
            .ToListAsync();
        beasContext.AttendanceReportLines.RemoveRange(existing);

        for (var i = 0; i < lines.Count; i++)
        {
            var newLine = AttendanceReportLineMapper.FromDtoToDb(lines[i], trimmed, lineNumber: i + 1);
            beasContext.AttendanceReportLines.Add(newLine);
        }

        await beasContext.SaveChangesAsync();

        return await GetByReportAsync(trimmed);
    }
}
