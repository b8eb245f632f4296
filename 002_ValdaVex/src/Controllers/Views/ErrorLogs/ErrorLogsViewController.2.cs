/*
 * Serves error-log data over HTTP from two sources: database entries fetched through the injected
 * repository, and raw *.log files read directly from a logs folder under the application base
 * directory. All handlers return JsonResult with the same PascalCase serializer options rather
 * than Ok. The class carries a READ requirement on "error-logs", and Purge also carries an Editor
 * requirement on "admin.configuration". The file endpoints work independently of the repository
 * and of each other.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc;

using BeasBusiness.Models.Analytics;
using BeasBusiness.Models.ErrorLog;
using ValdaVex.Others.Shared;

namespace ValdaVex.Controllers.Views.ErrorLogs;

/// <summary>
/// Error Logs view controller — returns analytics/summary data and log file contents.
/// </summary>
[Route("api/views/error-logs")]
[Tags("ErrorLogs")]
[RequirePermission("error-logs", AccessLevel.READ)]
public class ErrorLogsViewController : BaseViewController
{
    /// <summary>
    /// Repository behind the KPI, chart, recent, by-id and purge endpoints; the log-file endpoints
    /// never use it.
    /// </summary>
    private readonly IErrorLogRepository errorLogService;

    public ErrorLogsViewController(IErrorLogRepository errorLogService)
    {
        this.errorLogService = errorLogService;
    }

    /// <summary>
    /// Get error KPI statistics.
    /// </summary>
    [HttpGet("kpis")]
    [ProducesResponseType(typeof(ErrorLogKpiDto), 200)]
    public async Task<IActionResult> GetKpis()
    {
        var kpis = await errorLogService.GetErrorKpisAsync();
        // Every handler wraps its data in JsonResult with RenrizaJsonOptions.PascalCase, so all
        // responses from this controller share one serializer setup.
        return new JsonResult(kpis, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Get error counts over time as chart data points.
    /// </summary>
    [HttpGet("chart")]
    [ProducesResponseType(typeof(List<AnalyticsChartPointDto>), 200)]
    public async Task<IActionResult> GetChart([FromQuery] int days = 30)
    {
        var data = await errorLogService.GetErrorsOverTimeAsync(days);
        return new JsonResult(data, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Get recent error logs.
    /// </summary>
    [HttpGet("recent")]
    [ProducesResponseType(typeof(List<ErrorLogDto>), 200)]
    public async Task<IActionResult> GetRecent([FromQuery] int limit = 200)
    {
        var errors = await errorLogService.GetRecentErrorsAsync(limit);
        return new JsonResult(errors, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Get a single error log entry by ID.
    /// </summary>
    [HttpGet("{id:int}")]
    [ProducesResponseType(typeof(ErrorLogDto), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetById(int id)
    {
        var log = await errorLogService.GetErrorByIdAsync(id);
        // A null from the repository is the only path to 404 here.
        if (log == null) return NotFound();
        return new JsonResult(log, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Purge old error log entries.
    /// </summary>
    [HttpDelete("purge")]
    [RequirePermission("admin.configuration", AccessLevel.Editor)]
    [ProducesResponseType(typeof(object), 200)]
    public async Task<IActionResult> Purge([FromQuery] int retentionDays = 90)
    {
        var deleted = await errorLogService.PurgeOldErrorsAsync(retentionDays);
        // The count is wrapped in an anonymous object, so the body is a JSON object with one
        // property rather than a bare number.
        return new JsonResult(new { deleted }, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// List available log files in the logs directory.
    /// </summary>
    [HttpGet("files")]
    [ProducesResponseType(typeof(List<LogFileDto>), 200)]
    public IActionResult GetLogFiles()
    {
        // The folder is resolved from AppContext.BaseDirectory, not the process working directory.
        // A missing folder returns an empty list, not a 404.
        var logsDir = Path.Combine(AppContext.BaseDirectory, "logs");
        if (!Directory.Exists(logsDir))
        {
            return new JsonResult(Array.Empty<LogFileDto>(), RenrizaJsonOptions.PascalCase);
        }

        // Only *.log files at the top level of the folder are listed, newest write time first.
        var files = new DirectoryInfo(logsDir)
            .GetFiles("*.log")
            .OrderByDescending(f => f.LastWriteTime)
            .Select(f => new LogFileDto
            {
                FileName     = f.Name,
                SizeBytes    = f.Length,
                LastModified = f.LastWriteTime
            })
            .ToList();

        return new JsonResult(files, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// Read the tail of a specific log file. Supports optional line limit (default 500).
    /// File name must end in .log and must not contain path traversal characters.
    /// </summary>
    [HttpGet("files/{fileName}")]
    [ProducesResponseType(typeof(object), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(400)]
    public IActionResult GetLogFileContent(string fileName, [FromQuery] int lines = 500)
    {
        // Security: reject path traversal attempts
        if (fileName.Contains("..") || fileName.Contains('/') || fileName.Contains('\\')
            || !fileName.EndsWith(".log"))
        {
            // Rejects any "..", either slash, and names not ending in ".log". EndsWith here is
            // case-sensitive, so "app.LOG" gets a 400.
            return BadRequest(new { error = new { status = 400, message = "Invalid file name" } });
        }

        var logsDir = Path.Combine(AppContext.BaseDirectory, "logs");
        var filePath = Path.Combine(logsDir, fileName);

        if (!System.IO.File.Exists(filePath))
        {
            return NotFound();
        }

        // The whole file is read into memory before the tail is taken, so cost grows with file
        // size, not with the lines requested.
        var allLines = new List<string>();
        // FileShare.ReadWrite allows opening a file that a logger still holds open for writing.
        // Without it, the open could fail with an IOException.
        using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (var reader = new StreamReader(stream))
        {
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                allLines.Add(line);
            }
        }

        var tail = allLines.Count <= lines
            ? allLines
            : allLines.GetRange(allLines.Count - lines, lines);

        // totalLines is the full file count, so a client can tell how many lines were left out of
        // the tail.
        return new JsonResult(new
        {
            fileName,
            totalLines = allLines.Count,
            lines      = tail
        }, RenrizaJsonOptions.PascalCase);
    }
}
