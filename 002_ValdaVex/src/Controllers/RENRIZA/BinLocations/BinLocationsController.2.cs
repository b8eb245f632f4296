/*
 * Lists bin locations under api/renriza/BinLocations, with a class-level read permission on
 * warehouses. Get returns the repository's IQueryable through Ok without enumerating or filtering
 * it.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System.Diagnostics.CodeAnalysis;

namespace ValdaVex.Controllers.RENRIZA.BinLocations
{
    /// <summary>
    /// 仓库
    /// </summary>
    [Route("api/renriza/BinLocations")]
    [Tags("Bin Locations")]
    [RequirePermission("warehouses", AccessLevel.Read)]
    public class BinLocationsController : BaseODataController
    {
        /// <summary>
        /// Set once in the constructor and read only by Get.
        /// </summary>
        private readonly IBinLocationsRepository binLocationsService;

        /// <summary>
        /// 初始化仓库/库位控制器
        /// </summary>
        public BinLocationsController(IBinLocationsRepository binLocationsService)
        {
            this.binLocationsService = binLocationsService;
        }

        /// <summary>
        /// 获取所有仓库
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BinLocationDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BinLocationDto>> Get()
        {
            // Any filtering beyond what the repository applies has to happen after this method
            // returns.
            return Ok(binLocationsService.Get());
        }
    }
}
