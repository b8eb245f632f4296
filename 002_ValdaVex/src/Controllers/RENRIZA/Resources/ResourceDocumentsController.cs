/*
 * Uploads, downloads and deletes the document files attached to one resource, identified by the
 * aplatzId route segment. IResourceDocumentsFileRepository handles storage: it saves uploads and
 * returns the stored name and URL, maps a requested name to a physical path, and removes files.
 * The controller only checks input and shapes the responses. Download and delete take the file
 * name through a catch-all route segment, so the name may contain slashes.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Files;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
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

        /// <summary>
        /// Uploads a file. Form field name is <c>file</c>. Returns the saved
        /// filename + the URL of the stored file.
        /// </summary>
        [HttpPost]
        [RequirePermission("resources", AccessLevel.Write)]
        [RequestSizeLimit(10 * 1024 * 1024)]   // 10 MB cap
        [ProducesResponseType(typeof(UploadResult), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult> Upload(
            [FromRoute] string aplatzId,
            IFormFile file)
        {
            // A missing form field named file binds to null, and an empty upload has Length 0.
            // Both get a 400 with an error object holding code 400 and a message, before any
            // storage call.
            if (file == null || file.Length == 0)
            {
                return BadRequest(new
                {
                    error = new
                    {
                        code = StatusCodes.Status400BadRequest,
                        message = "No file provided.",
                    },
                });
            }

            // The using declaration keeps the stream open until the method returns, which is after
            // UploadAsync has finished reading it.
            using var stream = file.OpenReadStream();
            // file.FileName is the name the client supplied. The repository returns the name it
            // actually saved under, and that name is what the client gets back.
            var (savedName, url) = await documentsFileService.UploadAsync(aplatzId, file.FileName, stream);

            return new JsonResult(new UploadResult
            {
                FileName = savedName,
                Url = url,
            }, RenrizaJsonOptions.PascalCase)
            {
                // Setting StatusCode on the JsonResult turns the default 200 into 201 while
                // keeping the PascalCase options.
                StatusCode = StatusCodes.Status201Created,
            };
        }

        /// <summary>Downloads one attached document file of a resource.</summary>
        [HttpGet("{**fileName}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetFile(
            [FromRoute] string aplatzId,
            [FromRoute] string fileName)
        {
            // A null path means the repository found no file for this resource and name.
            string? physicalPath = await documentsFileService.GetFilePathAsync(aplatzId, fileName);

            if (physicalPath == null)
            {
                // Signals absence by throwing rather than returning NotFound, passing the entity
                // label, the resource id and the requested name.
                throw new EntityNotFoundException("DOCUMENT", aplatzId, fileName);
            }

            // Path.GetFileName drops any folder part to form the download name. For example, a
            // request for drawings/part.pdf is served as part.pdf.
            return FileDownloads.Serve(
                this,
                physicalPath,
                Path.GetFileName(fileName));
        }

        /// <summary>
        /// Deletes a file and returns 204 without a body.
        /// </summary>
        [HttpDelete("{**fileName}")]
        [RequirePermission("resources", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        public async Task<ActionResult> Delete(
            [FromRoute] string aplatzId,
            [FromRoute] string fileName)
        {
            // Unlike GetFile, nothing here checks for a null path. NoContent is returned once
            // DeleteAsync completes without throwing.
            await documentsFileService.DeleteAsync(aplatzId, fileName);
            return NoContent();
        }

        /// <summary>
        /// The body of the 201 upload response; required forces both values to be set when the
        /// object is created.
        /// </summary>
        public class UploadResult
        {
            public required string FileName { get; set; }
            public required string Url      { get; set; }
        }
    }
}
