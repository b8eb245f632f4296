/*
 * Reads business partners under api/renriza/BusinessPartners with read permission on
 * business-partners. It returns either the whole set as an IQueryable or one partner looked up by
 * its CardCode string. The keyed action returns Ok with the found DTO, or RENRIZANotFound when the
 * repository yields null.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Controllers.RENRIZA.BusinessPartners
{
    /// <summary>
    /// 业务伙伴
    /// </summary>
    [Route("api/renriza/BusinessPartners")]
    [Tags("BusinessPartners")]
    [RequirePermission("business-partners", AccessLevel.Read)]
    public class BusinessPartnersController : BaseODataController
    {
        /// <summary>
        /// The only field; both Get overloads query through it.
        /// </summary>
        private readonly IBusinessPartnersRepository businessPartnersRepository;

        /// <summary>
        /// 初始化业务伙伴控制器
        /// </summary>
        public BusinessPartnersController(IBusinessPartnersRepository businessPartnersRepository)
        {
            this.businessPartnersRepository = businessPartnersRepository;
        }

        /// <summary>
        /// 获取所有业务伙伴
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BusinessPartnerDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BusinessPartnerDto>> Get()
        {
            return Ok(businessPartnersRepository.Get());
        }

        /// <summary>
        /// 根据CardCode获取业务伙伴
        /// </summary>
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(BusinessPartnerDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<BusinessPartnerDto>> Get([FromRoute] string key)
        {
            // The CardCode arrives as the raw route segment and is passed on unchanged.
            var businessPartner = await businessPartnersRepository.GetByKeyAsync(key);
            if (businessPartner == null)
            {
                // For example, GET api/renriza/BusinessPartners/C001 with no match passes
                // ("CardCode", "C001") to RENRIZANotFound.
                return RENRIZANotFound("BusinessPartner", ("CardCode", key));
            }

            return Ok(businessPartner);
        }
    }
}
