/*
 * Serves one stored file belonging to a work order position. The catch-all route segment lets
 * fileName contain slashes. The repository maps the position key and name to a physical path. A
 * missing file surfaces as a thrown EntityNotFoundException rather than a returned result.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Files;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrderPositions;

[ApiController]
[Route("api/renriza/WorkOrderPositions/{docEntry:int}/{lineNumber:int}/documents")]
[Tags("Work Order Position Documents")]
[RequirePermission("work-order-positions", BeasBusiness.Models.Permission.AccessLevel.Read)]
public class WorkOrderPositionDocumentsController : ControllerBase
{
    private readonly IWorkOrderPositionDocumentsFileRepository documentsFileService;

    public WorkOrderPositionDocumentsController(IWorkOrderPositionDocumentsFileRepository documentsFileService)
    {
        this.documentsFileService = documentsFileService;
    }

    [HttpGet("{**fileName}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> GetFile([FromRoute] int docEntry, [FromRoute] int lineNumber, [FromRoute] string fileName)
    {
        var physicalPath = await documentsFileService.GetFilePathAsync(docEntry, lineNumber, fileName);
        if (physicalPath == null)
            throw new EntityNotFoundException("DOCUMENT", docEntry, lineNumber, fileName);
        // Path.GetFileName keeps only the last segment for the download name, so a requested
        // "drawings/part.pdf" is offered as "part.pdf".
        return FileDownloads.Serve(this, physicalPath, Path.GetFileName(fileName));
    }
}
