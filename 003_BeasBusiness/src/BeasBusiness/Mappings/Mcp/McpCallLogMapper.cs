/*
 * Projects stored MCP call log rows into DTOs as a LINQ expression, so a query provider can
 * translate the copy inside a Select.
 */
using BeasBusiness.Models.Mcp;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Mcp;

/// <summary>
/// Statisk Mapper for McpCallLog.
/// </summary>
internal static class McpCallLogMapper
{
    /// <summary>
    /// Each field is copied as is, so nulls stay null, unlike the trimming mappers.
    /// </summary>
    public static readonly Expression<Func<McpCallLogDB, McpCallLogDto>> FromDbToDto = db => new McpCallLogDto
    {
        Id = db.Id,
        CreatedAtUtc = db.CreatedAtUtc,
        UserCode = db.UserCode,
        AuthMethod = db.AuthMethod,
        ClientName = db.ClientName,
        ClientVersion = db.ClientVersion,
        OAuthClientId = db.OAuthClientId,
        SessionId = db.SessionId,
        ToolName = db.ToolName,
        Arguments = db.Arguments,
        Outcome = db.Outcome,
        Message = db.Message,
        DurationMs = db.DurationMs
    };
}
