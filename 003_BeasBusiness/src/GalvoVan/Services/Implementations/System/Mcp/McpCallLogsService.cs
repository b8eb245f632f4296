/*
 * Maps stored MCP call log rows to DTOs for read-only querying, and writes one new row per
 * recorded call. Before a row is added, every text field is cut to its own maximum length, and a
 * null tool name or outcome gets a fallback value.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Mcp;
using BeasBusiness.Services.Repositories.System.Mcp;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.System.Mcp;

/// <summary>
/// Persists McpCallLog rows one at a time.
/// </summary>
public class McpCallLogsService : IMcpCallLogsRepository
{
    private readonly BeasDbContext beasContext;

    public McpCallLogsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>The recorded calls, read-only, for OData queries.</summary>
    public IQueryable<McpCallLogDto> Get()
    {
        // The projection stays an IQueryable, so any filtering or paging a caller adds is
        // translated into the database query rather than run in memory.
        return beasContext.McpCallLogs.AsNoTracking().Select(log => new McpCallLogDto
        {
            Id = log.Id,
            CreatedAtUtc = log.CreatedAtUtc,
            UserCode = log.UserCode,
            AuthMethod = log.AuthMethod,
            ClientName = log.ClientName,
            ClientVersion = log.ClientVersion,
            OAuthClientId = log.OAuthClientId,
            SessionId = log.SessionId,
            ToolName = log.ToolName,
            Arguments = log.Arguments,
            Outcome = log.Outcome,
            Message = log.Message,
            DurationMs = log.DurationMs
        });
    }

    public async Task RecordAsync(McpCallLogDto call, CancellationToken cancellationToken = default)
    {
        // For example, a 5000-character Arguments string is stored as its first 4000 characters. A
        // null ToolName is stored as empty and a null Outcome as "ERROR", but an empty Outcome
        // stays empty.
        beasContext.McpCallLogs.Add(new McpCallLogDB
        {
            CreatedAtUtc = call.CreatedAtUtc,
            UserCode = Truncate(call.UserCode, 50),
            AuthMethod = Truncate(call.AuthMethod, 20),
            ClientName = Truncate(call.ClientName, 100),
            ClientVersion = Truncate(call.ClientVersion, 50),
            OAuthClientId = Truncate(call.OAuthClientId, 100),
            SessionId = Truncate(call.SessionId, 100),
            ToolName = Truncate(call.ToolName, 100) ?? string.Empty,
            Arguments = Truncate(call.Arguments, 4000),
            Outcome = Truncate(call.Outcome, 10) ?? "ERROR",
            Message = Truncate(call.Message, 1000),
            DurationMs = call.DurationMs
        });

        // Saving here makes each recorded call its own database round trip.
        await beasContext.SaveChangesAsync(cancellationToken);
    }

    private static string? Truncate(string? value, int maxLength)
    {
        // Null and strings already within the limit pass through unchanged.
        if (value == null || value.Length <= maxLength)
        {
            return value;
        }

        return value.Substring(0, maxLength);
    }
}
