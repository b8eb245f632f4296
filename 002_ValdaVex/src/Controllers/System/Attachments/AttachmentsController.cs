/*
 * Uploads shared attachments, reports the attachment rules and downloads stored files. Uploading
 * needs Subscribe level and reading needs ReadOnly level, each on any one of the same five
 * permission areas. An upload streams the form file into the repository, which returns either a
 * conflict flag or the stored record. Downloads resolve a catch-all name to a physical path before
 * serving it.
 */
using System.Threading.Tasks;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Files;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Attachments
{
    [ApiController]
    [Route("api/system/attachments")]
    [Tags("Attachments")]
    public class AttachmentsController : ControllerBase
    {
        private readonly IAttachmentsRepository attachments;

        public AttachmentsController(IAttachmentsRepository attachments)
        {
            this.attachments = attachments;
        }

        [HttpPost]
        [RequestSizeLimit(200 * 1024 * 1024)]
        [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.Subscribe,
            "routing-headers",
            "work-orders",
            "operation-catalogs",
            "resources",
            "qc-inspection-plans")]
        [ProducesResponseType(typeof(BeasBusiness.Models.Attachment.AttachmentDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        [ProducesResponseType(409)]
        public async Task<ActionResult> Upload(IFormFile file, [FromQuery] bool overwrite = false)
        {
            // A missing form field and a zero-byte file are both rejected before the repository is
            // touched, so an empty upload never reaches storage.
            if (file == null || file.Length == 0)
            {
                throw new ArgumentException("No file provided.");
            }

            // The stream is disposed when the method returns, after UploadAsync has finished
            // reading it.
            using var stream = file.OpenReadStream();
            // The overwrite query flag is passed through unchanged; whether an existing name
            // counts as a conflict is decided by the repository.
            var result = await attachments.UploadAsync(file.FileName, stream, overwrite);

            if (result.Conflict)
            {
                // CONFLICT (409) via RENRIZA — pide confirmacion para sobrescribir.
                throw new AlreadyExistsException("ATTACHMENT", new object[] { result.FileName });
            }

            // Answers 201 with the stored record, serialized with the PascalCase options instead
            // of the app's default JSON settings.
            return new JsonResult(result.Stored, RenrizaJsonOptions.PascalCase) { StatusCode = 201 };
        }

        /// <summary>
        /// The literal rules segment outranks the catch-all file route, so a request for rules is
        /// always handled here and never by GetFile.
        /// </summary>
        [HttpGet("rules")]
        [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.ReadOnly,
            "routing-headers",
            "work-orders",
            "operation-catalogs",
            "resources",
            "qc-inspection-plans")]
        [ProducesResponseType(typeof(BeasBusiness.Models.FileStore.FileStoreRulesDto), 200)]
        [ProducesResponseType(403)]
        public async Task<ActionResult> GetRules()
        {
            var rules = await attachments.GetRulesAsync();
            return new JsonResult(rules, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("{**fileName}")]
        [RequirePermissionAny(BeasBusiness.Models.Permission.AccessLevel.ReadOnly,
            "routing-headers",
            "work-orders",
            "operation-catalogs",
            "resources",
            "qc-inspection-plans")]
        [ProducesResponseType(200)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> GetFile([FromRoute] string fileName)
        {
            var filePath = await attachments.GetFilePathAsync(fileName);
            if (filePath == null)
            {
                throw new BeasBusiness.Others.Exceptions.EntityNotFoundException("ATTACHMENT", new object[] { fileName });
            }

            return FileDownloads.Serve(this, filePath, Path.GetFileName(fileName));
        }
    }
}
