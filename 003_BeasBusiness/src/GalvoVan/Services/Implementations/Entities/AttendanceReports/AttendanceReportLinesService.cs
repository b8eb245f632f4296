/*
 * Reads and rewrites the ordered lines of one attendance report, matching the report name with
 * surrounding spaces trimmed on both the stored column and the argument. GetByReportAsync returns
 * the lines sorted by line number. ReplaceAsync checks that the report exists and validates every
 * incoming line. It then removes the stored lines, adds the new ones numbered from 1, saves once
 * and rereads the result through GetByReportAsync.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.AttendanceReport;
using BeasBusiness.Models.AttendanceReport;
using BeasBusiness.Others.Exceptions;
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
        string trimmed = reportName.Trim();
        // Because both the argument and the column are trimmed, a stored name "R1 " is found by
        // "R1".
        List<AttendanceReportLineDB> lines = await beasContext.AttendanceReportLines
            .AsNoTracking()
            .Where(l => l.ReportName.Trim() == trimmed)
            .OrderBy(l => l.LineNumber)
            .ToListAsync();
        return lines.Select(AttendanceReportLineMapper.ToDto).ToList();
    }

    public async Task<List<AttendanceReportLineDto>> ReplaceAsync(
        string reportName,
        IReadOnlyList<AttendanceReportLineDto> lines)
    {
        string trimmed = reportName.Trim();
        if (!await beasContext.AttendanceReports.AnyAsync(r => r.ReportName.Trim() == trimmed))
        {
            // An unknown report fails before any line is validated or removed.
            throw new EntityNotFoundException("ATTENDANCE_REPORT", trimmed);
        }

        // Validate every incoming line before touching the existing ones, so a bad row doesn't
        // leave the report half-wiped.
        foreach (AttendanceReportLineDto line in lines)
        {
            AttendanceReportLineMapper.FromDtoToDomain(line).Validate();
        }

        List<AttendanceReportLineDB> existing = await beasContext.AttendanceReportLines
            .Where(l => l.ReportName.Trim() == trimmed)
            .ToListAsync();
        // The removal and the adds below are only staged, and the single SaveChangesAsync applies
        // them together. Old lines are gone only once the new set is saved.
        beasContext.AttendanceReportLines.RemoveRange(existing);

        for (int i = 0; i < lines.Count; i++)
        {
            // Receives its list position plus one, so three incoming lines are handed 1, 2 and 3
            // in list order. An empty list just clears the report.
            beasContext.AttendanceReportLines.Add(
                AttendanceReportLineMapper.FromDtoToDb(lines[i], trimmed, i + 1));
        }

        await beasContext.SaveChangesAsync();
        // Rereads so the result shows the saved rows in line-number order.
        return await GetByReportAsync(trimmed);
    }
}
