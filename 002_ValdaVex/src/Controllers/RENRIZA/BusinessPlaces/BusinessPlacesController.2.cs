/*
 * Lists business places under api/renriza/BusinessPlaces by passing the repository's IQueryable to
 * Ok. Neither the class nor the action carries a RequirePermission or ProducesResponseType
 * attribute, so no permission check or response type is declared here.
 */
using ValdaVex.Others.Shared;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.BusinessPlace;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System.Diagnostics.CodeAnalysis;

namespace ValdaVex.Controllers.RENRIZA.BusinessPlaces
{
    /// <summary>
    /// 业务地点
    /// </summary>
    [Route("api/renriza/BusinessPlaces")]
    [Tags("Business Places")]
    public class BusinessPlacesController : BaseODataController
    {
        /// <summary>
        /// Injected once per controller instance and read only by Get.
        /// </summary>
        private readonly IBusinessPlacesRepository businessPlacesService;

        /// <summary>
        /// 初始化业务地点控制器
        /// </summary>
        public BusinessPlacesController(IBusinessPlacesRepository businessPlacesService)
        {
            this.businessPlacesService = businessPlacesService;
        }

        /// <summary>
        /// 获取所有业务地点
        /// </summary>
        [HttpGet]
        public ActionResult<IQueryable<BusinessPlaceDto>> Get()
        {
            return Ok(businessPlacesService.Get());
        }
    }
}
