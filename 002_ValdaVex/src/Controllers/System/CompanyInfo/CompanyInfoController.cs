/*
 * Exposes the company information record through a single read-only GET. The repository does the
 * loading with the request's cancellation token, and the result is written as PascalCase JSON.
 */
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace ValdaVex.Controllers.System.CompanyInfo
{
    [ApiController]
    [Route("api/system/company-info")]
    [Tags("System Setup")]
    public class CompanyInfoController : ControllerBase
    {
        private readonly ICompanyInfoRepository companyInfoService;

        public CompanyInfoController(
            ICompanyInfoRepository companyInfoService)
        {
            this.companyInfoService = companyInfoService;
        }

        /// <summary>
        /// Returns the CompanyInfo record.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(BeasBusiness.Models.CompanyInfo.CompanyInfoDto), 200)]
        public async Task<ActionResult> Get(CancellationToken cancellationToken)
        {
            var result = await companyInfoService.GetAsync(cancellationToken);
            // Passing the options on the JsonResult keeps the property names as in the DTO
            // whatever the global JSON settings are.
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }
    }
}
