/*
 * Lists BEAS calendar entries under api/renriza/BeasKalenders by returning the repository's
 * IQueryable through Ok. No RequirePermission attribute appears on this class or its action.
 */
using ValdaVex.Others.Shared;
using BeasBusiness.Models.BeasKalender;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System.Diagnostics.CodeAnalysis;

namespace ValdaVex.Controllers.RENRIZA.BeasKalenders
{
    /// <summary>
    /// Beas交易行事历
    /// </summary>
    [Route("api/renriza/BeasKalenders")]
    [Tags("Beas Calendar")]
    public class BeasKalendersController : BaseODataController
    {
        /// <summary>
        /// Repository injected through the constructor; Get is its only user.
        /// </summary>
        private readonly IBeasKalendersRepository service;

        /// <summary>
        /// 初始化Beas交易行事历控制器
        /// </summary>
        public BeasKalendersController(IBeasKalendersRepository service)
        {
            this.service = service;
        }

        /// <summary>
        /// 获取所有Beas交易行事历
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BeasKalenderDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BeasKalenderDto>> Get()
        {
            return Ok(service.Get());
        }
    }
}
