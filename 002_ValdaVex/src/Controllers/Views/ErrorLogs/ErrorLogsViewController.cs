/*
 * Backs the error-log view. The KPI, chart, recent-entry, single-entry and purge actions go
 * through IErrorLogRepository, while the two file actions read .log files directly from
 * ServerLayout.LogsDirectory. Each successful response is written as a JsonResult using
 * RenrizaJsonOptions.PascalCase rather than the default formatter settings. Reads need the
 * error-logs permission at Browser level, and Purge also carries an admin.configuration Editor
 * attribute.
 */
using BeasBusiness.Models.ErrorLog;
using BeasBusiness.Services.Repositories.Views;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.ErrorLogs;

[Route("api/views/error-logs")]
[Tags("ErrorLogs")]
[RequirePermission("error-logs", BeasBusiness.Models.Permission.AccessLevel.Browser)]
public class ErrorLogsViewController : BaseViewController
{
    private readonly IErrorLogRepository errorLogService;

    public ErrorLogsViewController(IErrorLogRepository errorLogService)
    {
        this.errorLogService = errorLogService;
    }

    [HttpGet("kpis")]
    [ProducesResponseType(typeof(ErrorLogKpiDto), 200)]
    public async Task<IActionResult> GetKpis()
    {
        var result = await errorLogService.GetErrorKpisAsync();
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("chart")]
    [ProducesResponseType(typeof(List<BeasBusiness.Models.Analytics.AnalyticsChartPointDto>), 200)]
    public async Task<IActionResult> GetChart([FromQuery] int days = 30)
    {
        // days defaults to 30 and is passed to the repository as given.
        var result = await errorLogService.GetErrorsOverTimeAsync(days);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("recent")]
    [ProducesResponseType(typeof(List<ErrorLogDto>), 200)]
    public async Task<IActionResult> GetRecent([FromQuery] int limit = 200)
    {
        // limit defaults to 200 and is passed through unchanged.
        var result = await errorLogService.GetRecentErrorsAsync(limit);
        return new JsonResult(result, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("{id:int}")]
    [ProducesResponseType(typeof(ErrorLogDto), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetById(int id)
    {
        var entry = await errorLogService.GetErrorByIdAsync(id);
        // An unknown id is the only 404 case; otherwise the entry is serialized in the same way as
        // the other reads.
        if (entry == null) return NotFound();
        return new JsonResult(entry, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("purge")]
    [RequirePermission("admin.configuration", BeasBusiness.Models.Permission.AccessLevel.Editor)]
    [ProducesResponseType(typeof(object), 200)]
    public async Task<IActionResult> Purge([FromQuery] int retentionDays = 90)
    {
        // retentionDays defaults to 90. The repository's returned count is wrapped as deletedCount
        // in an anonymous object.
        var deleted = await errorLogService.PurgeOldErrorsAsync(retentionDays);
        return new JsonResult(new { deletedCount = deleted }, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("files")]
    [ProducesResponseType(typeof(List<LogFileDto>), 200)]
    public IActionResult GetLogFiles()
    {
        var logsDir = BeasBusiness.Others.Shared.ServerLayout.LogsDirectory;
        // A missing logs directory yields an empty list rather than 404.
        if (!Directory.Exists(logsDir))
        {
            return new JsonResult(Array.Empty<LogFileDto>(), RenrizaJsonOptions.PascalCase);
        }

        var dirInfo = new DirectoryInfo(logsDir);
        // GetFiles with a pattern searches only the top directory. Files are sorted with the most
        // recently written first, then projected to DTOs.
        var files = dirInfo.GetFiles("*.log")
            .OrderByDescending(f => f.LastWriteTime)
            .Select(f => new LogFileDto
            {
                FileName = f.Name,
                SizeBytes = f.Length,
                LastModified = f.LastWriteTime
            })
            .ToList();

        return new JsonResult(files, RenrizaJsonOptions.PascalCase);
    }

    [HttpGet("files/{fileName}")]
    [ProducesResponseType(typeof(object), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(400)]
    public IActionResult GetLogFileContent(string fileName, [FromQuery] int lines = 500)
    {
        // Security: prevent path traversal
        if (fileName.Contains("..") || fileName.Contains('/') || fileName.Contains('\\') || !fileName.EndsWith(".log"))
        {
            // For example "app.log" passes, while "../app.log", "logs/app.log" and "app.LOG" are
            // rejected; the last one fails because this EndsWith overload is case-sensitive.
            throw new ArgumentException("Invalid file name");
        }

        var logsDir = BeasBusiness.Others.Shared.ServerLayout.LogsDirectory;
        var filePath = Path.Combine(logsDir, fileName);

        if (!global::System.IO.File.Exists(filePath))
        {
            return NotFound();
        }

        // Read all lines, then keep the last N
        var allLines = new List<string>();
        // FileShare.ReadWrite lets the file be opened even while another writer still holds it
        // open for writing.
        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var reader = new StreamReader(stream))
        {
            while (reader.ReadLine() is { } line)
            {
                allLines.Add(line);
            }
        }

        // Worked example: a file of 1200 lines with lines = 500 takes GetRange(700, 500), which is
        // the last 500 lines. A 300-line file is returned whole, and lines = 0 on a non-empty file
        // gives an empty slice.
        var result = allLines.Count <= lines
            ? allLines
            : allLines.GetRange(allLines.Count - lines, lines);

        // totalLines reports the line count of the whole file, not the size of the returned slice.
        return new JsonResult(new { fileName, totalLines = allLines.Count, content = result }, RenrizaJsonOptions.PascalCase);
    }
}
