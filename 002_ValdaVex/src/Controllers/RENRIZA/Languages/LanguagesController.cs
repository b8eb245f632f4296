/*
 * Lists language lookup entries by returning the repository's query as is. Unlike the other
 * controllers in this group, it carries no RequirePermission or RequirePermissionAny attribute.
 */
using BeasBusiness.Models.Language;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Controllers.RENRIZA.Languages
{
    [Route("api/renriza/Languages")]
    [Tags("Languages")]
    public class LanguagesController : BaseODataController
    {
        private readonly ILanguagesRepository languagesService;

        public LanguagesController(ILanguagesRepository languagesService)
        {
            this.languagesService = languagesService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<LanguageLookupDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<LanguageLookupDto>> Get()
        {
            return Ok(languagesService.Get());
        }
    }
}
