using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using ValdaVex.Infrastructure.Serialization;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ValdaVex.Mcp;

/// <summary>
/// Runs an MCP tool and translates failures into safe, client-facing MCP errors.
/// </summary>
public static class McpToolExecutor
{
    /// <summary>
    /// Executes a tool and embeds its result (serialized PascalCase via
    /// <see cref="RenrizaJsonOptions.PascalCase"/>) as MCP structured content.
    /// </summary>
    public static Task<CallToolResult> ExecuteJsonAsync<T>(
        Microsoft.Extensions.Logging.ILogger logger,
        string toolName,
        Func<Task<T>> action)
    {
        // The tool body runs inside ExecuteAsync, so serialization failures in ToStructuredResult
        // are translated like any other tool error.
        return ExecuteAsync(logger, toolName, async () =>
        {
            var result = await action();
            return ToStructuredResult(result);
        });
    }

    /// <summary>
    /// Wraps a tool result as MCP structured content. Objects pass through as the wrapper
    /// object; anything else nests under an "Items" member so the output is always a JSON object.
    /// </summary>
    public static CallToolResult ToStructuredResult<T>(T result)
    {
        var node = JsonSerializer.SerializeToNode(result, RenrizaJsonOptions.PascalCase);
        // A top-level array or primitive becomes {"Items": ...}; for example a list [1,2] is
        // returned as {"Items":[1,2]}, so structured content is always an object.
        var root = node as JsonObject ?? new JsonObject { ["Items"] = node };
        // The text block carries the same JSON as the structured content, for clients that only
        // read text.
        var text = root.ToJsonString(RenrizaJsonOptions.PascalCase);

        return new CallToolResult
        {
            Content = [new TextContentBlock { Text = text }],
            StructuredContent = JsonSerializer.SerializeToElement(root, RenrizaJsonOptions.PascalCase),
        };
    }

    /// <summary>
    /// Executes the tool body and maps exceptions to <see cref="McpException"/>.
    /// </summary>
    public static async Task<T> ExecuteAsync<T>(
        Microsoft.Extensions.Logging.ILogger logger,
        string toolName,
        Func<Task<T>> action)
    {
        try
        {
            return await action();
        }
        catch (McpException)
        {
            // MCP errors already carry a client-facing message, so they are rethrown unchanged
            // rather than wrapped again.
            throw;
        }
        catch (OperationCanceledException)
        {
            // Cancellation propagates as-is so it is not reported or logged as a tool failure.
            throw;
        }
        catch (Exception ex)
        {
            throw Translate(logger, toolName, ex);
        }
    }

    /// <summary>True when the exception originated inside Beas code (exception Source starts with "Beas", or is this web API, whose tools check their own arguments).</summary>
    private static bool IsThrownByBeas(Exception ex) => ex.Source?.StartsWith("Beas", StringComparison.Ordinal) == true || ex.Source == typeof(McpToolExecutor).Assembly.GetName().Name;

    private static McpException Translate(Microsoft.Extensions.Logging.ILogger logger, string toolName, Exception ex)
    {
        // Only the exception types listed here expose their own message; anything unmatched falls
        // through to a generic text so internal details stay in the log.
        var message = ex switch
        {
            KeyNotFoundException => ex.Message,
            AuditReasonRequiredException reason =>
                $"{reason.Message} A change reason is required for entity '{reason.EntityName}'.",
            ValidationException => ex.Message,
            ArgumentException or InvalidOperationException when IsThrownByBeas(ex) => ex.Message,
            DbUpdateException => "The database refused the change. Check the server log for details.",
            DbException => "Database error while executing the tool. Check the server log for details.",
            HttpRequestException http => "A downstream service request failed: " + http.Message,
            UnauthorizedAccessException auth =>
                "Not authorized: " + auth.Message + " If this session is old, the stored SAP credentials may no longer be valid — log in again and reconnect with the new session token.",
            TimeoutException => "The operation timed out. Try again later.",
            LegacyApiException legacy => "The Beas legacy API is unavailable: " + legacy.Message,
            RenrizaOperationException renrizaErr => renrizaErr.Message,
            _ => "An internal error occurred. Check the server log for details.",
        };

        // This must match the pass-through cases above; business errors log as warnings,
        // everything else as errors.
        var handled = ex is KeyNotFoundException or AuditReasonRequiredException or ValidationException or RenrizaOperationException
                      || ((ex is ArgumentException or InvalidOperationException) && IsThrownByBeas(ex));
        if (handled)
        {
            logger.LogWarning(ex, "MCP tool {ToolName} failed with a handled business error", toolName);
        }
        else
        {
            logger.LogError(ex, "MCP tool {ToolName} failed", toolName);
        }

        return new McpException(message);
    }
}
