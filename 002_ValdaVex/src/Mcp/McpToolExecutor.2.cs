using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using System.Net.Http;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using ValdaVex.Others.Shared;
using Microsoft.EntityFrameworkCore;
using ModelContextProtocol;

namespace ValdaVex.Mcp;

/// <summary>
/// Runs one MCP tool body and converts every predictable failure into an <see cref="McpException"/>.
///
/// A tool that lets an exception escape must not reach the client verbatim: connection
/// strings, stack traces, and framework detail belong in the server log, not in an LLM's
/// context window.
/// </summary>
public static class McpToolExecutor
{
    /// <summary>
    /// Executes <paramref name="action"/> and serializes its result for MCP transport.
    /// </summary>
    /// <remarks>
    /// This is the serializer used for HTTP responses — PascalCase — rather than MCP's
    /// default, which camel-cases.
    /// </remarks>
    public static Task<string> ExecuteJsonAsync<T>(
        ILogger logger,
        string toolName,
        Func<Task<T>> action)
        => ExecuteAsync(logger, toolName, async () =>
        {
            var result = await action();
            // Uses the same PascalCase options as the HTTP responses, so tool output matches REST
            // output field for field.
            return System.Text.Json.JsonSerializer.Serialize(result, RenrizaJsonOptions.PascalCase);
        });

    public static async Task<T> ExecuteAsync<T>(
        ILogger logger,
        string toolName,
        Func<Task<T>> action)
    {
        try
        {
            return await action();
        }
        catch (McpException)
        {
            // Already a caller-facing message; wrapping it again would replace its text.
            throw; // already safe to surface
        }
        catch (OperationCanceledException)
        {
            // Passed through untranslated so cancellation is not logged as a tool failure.
            throw; // the client aborted; there is nobody to deliver a response to
        }
        catch (Exception ex)
        {
            throw Translate(logger, toolName, ex);
        }
    }

    private static McpException Translate(ILogger logger, string toolName, Exception ex)
    {
        string message;
        bool handled;

        // Order matters: a derived type must come before its base. Case order decides which
        // message a caller sees.
        switch (ex)
        {
            case KeyNotFoundException e:
            {
                // An unknown key passed by the caller; unhandled, it would
                // reach the caller as an internal error.
                message = e.Message;
                // Business errors are counted as handled and logged as warnings; everything else
                // is logged as an error.
                handled = true;
                break;
            }
            case AuditReasonRequiredException e:
            {
                // Business rule, not a fault — a change reason is demanded
                // and the caller forgot to supply it. Carry the entity name
                // through so the caller can repair the request and retry.
                message = e.Message + " A change reason is required for entity '" + e.EntityName + "'.";
                handled = true;
                break;
            }
            case ValidationException:
            case ArgumentException:
                // The exception message is the validator's own text and is written for the
                // caller: it names the property and the rule that was not met.
                message = ex.Message;
                handled = true;
                break;

            case InvalidOperationException:
                // Raised deliberately for operations that cannot proceed; their text
                // is meant for the caller.
                message = ex.Message;
                handled = true;
                break;

            case DbUpdateException:
                // Generic text keeps table and constraint detail out of the reply; the full
                // failure is logged as an error.
                message = "Database error while saving changes. Check the server log for details.";
                handled = false;
                break;

            case DbException:
                // Generic text keeps provider detail such as connection strings out of the reply.
                message = "Database error while executing the tool. Check the server log for details.";
                handled = false;
                break;

            case HttpRequestException e:
                // Covers the downstream service calls that the write tools make.
                message = "A downstream service request failed: " + e.Message;
                handled = false;
                break;

            case UnauthorizedAccessException unauthorized:
                // Most often a stale session whose stored SAP credentials are no
                // longer valid; the remediation is to log in again.
                message = "Not authorized: " + unauthorized.Message +
                          " If this session is old, the stored SAP credentials may no longer be valid — log in again and reconnect with the new session token.";
                handled = false;
                break;

            case TimeoutException:
                message = "The operation timed out. Try again later.";
                handled = false;
                break;

            case LegacyApiException e:
                message = "The Beas legacy API is unavailable: " + e.Message;
                handled = false;
                break;

            case RenrizaOperationException e:
                // A non-2xx answer from SAP, carrying SAP's own error text. It is a
                // statement about the request, not a defect here.
                message = e.Message;
                handled = true;
                break;

            default:
                message = "An internal error occurred. Check the server log for details.";
                handled = false;
                break;
        }

        if (handled)
        {
            // Business errors are expected; log them as warnings.
            logger.LogWarning(ex, "MCP tool {ToolName} failed with a handled business error", toolName);
        }
        else
        {
            logger.LogError(ex, "MCP tool {ToolName} failed", toolName);
        }

        // Only the message crosses to the client; the original exception is not attached.
        return new McpException(message);
    }
}
