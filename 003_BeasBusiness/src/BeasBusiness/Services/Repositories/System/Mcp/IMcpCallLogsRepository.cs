using BeasBusiness.Models.Mcp;

namespace BeasBusiness.Services.Repositories.System.Mcp;

/// <summary>
/// Read/write access to the MCP call log.
/// </summary>
public interface IMcpCallLogsRepository
{
    IQueryable<McpCallLogDto> Get();

    /// <summary>
    /// Appends one call record to the log.
    /// </summary>
    Task RecordAsync(McpCallLogDto call, CancellationToken cancellationToken = default);
}
