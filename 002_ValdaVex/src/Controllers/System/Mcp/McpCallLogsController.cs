/*
 * Gives read-only access to MCP call log entries, guarded at class level by read permission on
 * mcp-call-log. The list endpoint returns the repository's queryable for the OData pipeline to
 * shape, and the keyed endpoint filters that same queryable by Id.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Mcp;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.System.Mcp;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;

namespace ValdaVex.Controllers.System.Mcp;

[Tags("McpCallLogs")]
[Route("api/system/McpCallLogs")]
[RequirePermission("mcp-call-log", AccessLevel.ReadOnly)]
public class McpCallLogsController : BaseODataController
{
    private readonly IMcpCallLogsRepository mcpCallLogs;

    public McpCallLogsController(IMcpCallLogsRepository mcpCallLogs)
    {
        this.mcpCallLogs = mcpCallLogs;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<McpCallLogDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<McpCallLogDto>> Get()
    {
        return Ok(mcpCallLogs.Get());
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(McpCallLogDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public ActionResult<McpCallLogDto> Get([FromRoute] int key)
    {
        // A missing id gives a 404 built by the base helper with the MCP_CALL_LOG tag. A found
        // entry is written as PascalCase JSON, unlike the list, which goes through Ok.
        var item = mcpCallLogs.Get().FirstOrDefault(x => x.Id == key);
        if (item is null)
        {
            return RENRIZANotFound("MCP_CALL_LOG", key);
        }
        return new JsonResult(item, RenrizaJsonOptions.PascalCase);
    }
}
