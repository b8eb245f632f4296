/*
 * Downloads a file attached to a work order. The route supplies the work order's docEntry and a
 * catch-all file name, the repository resolves the pair to a physical path, and
 * FileDownloads.Serve sends that file.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Files;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.WorkOrders
{
    [ApiController]
    [Route("api/renriza/WorkOrders/{docEntry}/documents")]
    [Tags("Work Order Documents")]
    [RequirePermission("work-orders", BeasBusiness.Models.Permission.AccessLevel.ReadOnly)]
    public class WorkOrderDocumentsController : ControllerBase
    {
        private readonly IWorkOrderDocumentsFileRepository documentsFileService;

        public WorkOrderDocumentsController(IWorkOrderDocumentsFileRepository documentsFileService)
        {
            this.documentsFileService = documentsFileService;
        }

        /// <summary>
        /// The ** catch-all lets fileName contain slashes, so a nested name such as a/b.pdf arrives
        /// whole instead of splitting the route.
        /// </summary>
        [HttpGet("{**fileName}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetFile([FromRoute] string docEntry, [FromRoute] string fileName)
        {
            var filePath = await documentsFileService.GetFilePathAsync(docEntry, fileName);
            if (filePath == null)
            {
                throw new BeasBusiness.Others.Exceptions.EntityNotFoundException("DOCUMENT", new object[] { docEntry, fileName });
            }

            // Only the last segment of fileName becomes the download name; for a/b.pdf the client
            // sees b.pdf.
            return FileDownloads.Serve(this, filePath, Path.GetFileName(fileName));
        }
    }
}
