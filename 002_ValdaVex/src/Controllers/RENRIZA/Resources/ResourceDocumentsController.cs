using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Files;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Resources
{
    /// <summary>
    /// Serves the attached document files of a resource.
    /// </summary>
    [ApiController]
    [Route("api/renriza/Resources/{aplatzId}/documents")]
    [Tags("Resource Documents")]
    [RequirePermission("resources", global::BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class ResourceDocumentsController : ControllerBase
    {
        private readonly IResourceDocumentsFileRepository documentsFileService;

        public ResourceDocumentsController(IResourceDocumentsFileRepository documentsFileService)
        {
            this.documentsFileService = documentsFileService;
        }

        /// <summary>Downloads one attached document file of a resource.</summary>
        [HttpGet("{**fileName}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetFile(
            [FromRoute] string aplatzId,
            [FromRoute] string fileName)
        {
            // The catch-all route lets fileName contain slashes, so subfolder paths reach the
            // repository, which decides what maps to a real file.
            string? physicalPath = await documentsFileService.GetFilePathAsync(aplatzId, fileName);

            // A null path means no matching document, reported as a not-found error carrying both
            // the resource id and file name.
            if (physicalPath == null)
            {
                throw new EntityNotFoundException("DOCUMENT", aplatzId, fileName);
            }

            // Only the last path segment is offered as the download name, so a nested request like
            // "a/b.pdf" is saved as "b.pdf".
            return FileDownloads.Serve(
                this,
                physicalPath,
                Path.GetFileName(fileName));
        }
    }
}
