/*
 * Blocks MCP write tools until the user approves. RequireAsync skips the prompt when the caller
 * has the 'mcp.write-without-confirmation' grant and refuses clients that lack elicitation
 * support. Otherwise it sends the request from BuildRequest and checks the reply with
 * EnsureApproved, which throws McpException unless the user approved. Await RequireAsync before
 * persisting anything, because returning normally is the only sign of approval.
 */
using ModelContextProtocol;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;

namespace ValdaVex.Mcp;

/// <summary>Requires explicit user approval before an MCP write tool persists data.</summary>
public static class McpWriteConfirmation
{
    /// <summary>
    /// BuildRequest and EnsureApproved both use this property name, so changing it changes what
    /// clients must send back.
    /// </summary>
    public const string ConfirmedField = "confirmed";

    public static async Task RequireAsync(
        McpServer server,
        Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor,
        string toolName,
        string target,
        IReadOnlyList<string> changes,
        CancellationToken cancellationToken)
    {
        // Users with the explicit grant may write without being asked for confirmation.
        if (McpAuthorization.HasExplicitGrant(httpContextAccessor.HttpContext?.User, "mcp.write-without-confirmation"))
        {
            return;
        }

        // Checked before eliciting, so a client without elicitation gets this explanatory error
        // instead of being sent a request.
        if (server.ClientCapabilities?.Elicitation is null)
        {
            throw new McpException(
                "Write blocked: this MCP client cannot ask the user to confirm changes (it does not support elicitation). " +
                "Use a client that supports MCP elicitation, or, for an automated integration, ask an administrator to grant its user the 'mcp.write-without-confirmation' permission.");
        }

        var result = await server.ElicitAsync(BuildRequest(toolName, target, changes), cancellationToken);
        EnsureApproved(result);
    }

    public static ElicitRequestParams BuildRequest(
        string toolName,
        string target,
        IReadOnlyList<string> changes)
    {
        return new ElicitRequestParams
        {
            Message = BuildMessage(toolName, target, changes),
            RequestedSchema = new ElicitRequestParams.RequestSchema
            {
                Properties =
                {
                    [ConfirmedField] = new ElicitRequestParams.BooleanSchema
                    {
                        Title = "Approve this change",
                        Description = "Set to true to let the assistant save this change in Beas.",
                        Default = false,
                    },
                },
                Required = [ConfirmedField],
            },
        };
    }

    public static string BuildMessage(string toolName, string target, IReadOnlyList<string> changes)
    {
        var parts = new List<string>
        {
            "CONFIRM WRITE OPERATION",
            $"TOOL: {toolName}",
            $"TARGET: {target}",
        };

        // An empty changes list leaves out the CHANGES segment entirely.
        if (changes.Count > 0)
        {
            parts.Add($"CHANGES: {string.Join(", ", changes)}");
        }

        parts.Add("RISK: This saves real production data in Beas.");
        parts.Add("ACTION: Set confirmed=true only if you intend to continue.");

        // For tool X, target Y and changes ["Qty=5"], this yields "CONFIRM WRITE OPERATION | TOOL:
        // X | TARGET: Y | CHANGES: Qty=5 | RISK: ... | ACTION: ...".
        return string.Join(" | ", parts);
    }

    public static void EnsureApproved(ElicitResult result)
    {
        if (result.Action == "decline")
        {
            throw new McpException("Write operation was declined by the user.");
        }

        // Any action other than decline or accept, such as cancel, is reported as a cancellation.
        if (result.Action != "accept")
        {
            throw new McpException("Write operation was cancelled by the user.");
        }

        // Only a JSON true counts: a null content map, a missing key, false or the string "true"
        // all fail.
        var confirmed = result.Content is not null
                        && result.Content.TryGetValue(ConfirmedField, out var value)
                        && value.ValueKind == System.Text.Json.JsonValueKind.True;

        if (!confirmed)
        {
            throw new McpException("Write operation was not approved by the user.");
        }
    }
}
