/*
 * Exposes a single GET route that returns item supplier rows from the injected item suppliers view
 * repository. Access requires View level on the mrp-scenarios permission. The controller adds no
 * filtering or mapping of its own.
 */
using System.Linq;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Controllers;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.ItemSuppliers
{
    [Route("api/renriza/ItemSuppliers")]
    [Tags("MRP Results")]
    [RequirePermission("mrp-scenarios", AccessLevel.View)]
    public class ItemSuppliersController : BaseODataController
    {
        private readonly IItemSuppliersRepository itemSuppliersService;

        public ItemSuppliersController(
            IItemSuppliersRepository itemSuppliersService
        )
        {
            this.itemSuppliersService = itemSuppliersService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BeasBusiness.Models.Views.ItemSupplier.ItemSupplierDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BeasBusiness.Models.Views.ItemSupplier.ItemSupplierDto>> Get()
        {
            // The repository result is wrapped in a 200 response as is and is enumerated only when
            // it is serialized.
            return Ok(itemSuppliersService.Get());
        }
    }
}
