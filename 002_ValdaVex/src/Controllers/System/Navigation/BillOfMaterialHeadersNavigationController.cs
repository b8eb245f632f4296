/*
 * Serves first, last, previous and next navigation over bill of material headers, keyed by the
 * string ItemCode. The base endpoints order the repository's IQueryable by that code.
 */
using System.Linq.Expressions;
using ValdaVex.Controllers.System.Navigation;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation
{
    [ApiController]
    [Route("api/system/navigation/bill-of-material-headers")]
    [Tags("Navigation")]
    public class BillOfMaterialHeadersNavigationController : BaseNavigationController<BillOfMaterialHeaderDto>
    {
        private readonly IBillOfMaterialHeadersRepository billOfMaterialHeadersService;

        public BillOfMaterialHeadersNavigationController(IBillOfMaterialHeadersRepository billOfMaterialHeadersService)
        {
            this.billOfMaterialHeadersService = billOfMaterialHeadersService;
        }

        protected override IQueryable<BillOfMaterialHeaderDto> GetQuery() => billOfMaterialHeadersService.Get();

        /// <summary>
        /// Headers sharing an ItemCode count as one navigation step, because previous and next
        /// compare strictly against the current code.
        /// </summary>
        protected override Expression<Func<BillOfMaterialHeaderDto, string>> GetKeySelector() => x => x.ItemCode;
    }
}
