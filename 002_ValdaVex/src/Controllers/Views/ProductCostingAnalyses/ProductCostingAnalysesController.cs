/*
 * Offers two product costing analysis operations that forward to one repository and return its
 * result through the PascalCase JSON options: defaults for a document entry, and a calculation
 * from a posted request. There is no class-level permission attribute, so each action carries its
 * own check. Defaults accept read access to either work-orders or work-order-positions, while
 * calculating needs read access to work-orders.
 */
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.Views.ProductCostingAnalyses
{
    using BeasBusiness.Models.ProductCostingAnalysis;
    using BeasBusiness.Services.Repositories.Views;
    using Microsoft.AspNetCore.Http;

    [ApiController]
    [Route("api/views/product-costing-analysis")]
    [Tags("Product Costing Analysis")]
    public class ProductCostingAnalysesController : BaseViewController
    {
        private readonly IProductCostingAnalysesRepository productCostingAnalysesService;

        public ProductCostingAnalysesController(IProductCostingAnalysesRepository productCostingAnalysesService)
        {
            this.productCostingAnalysesService = productCostingAnalysesService;
        }

        [HttpGet("{docEntry}/defaults")]
        [ValdaVex.Infrastructure.Authorization.RequirePermissionAny(
            BeasBusiness.Models.Permission.AccessLevel.R,
            "work-orders", "work-order-positions")]
        [ProducesResponseType(typeof(ProductCostingAnalysisDefaultsDto), 200)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> GetDefaults(
            [FromRoute] int docEntry,
            CancellationToken cancellationToken = default)
        {
            var result = await productCostingAnalysesService.GetDefaultsAsync(docEntry, cancellationToken);
            return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }

        [HttpPost]
        [ValdaVex.Infrastructure.Authorization.RequirePermission("work-orders", BeasBusiness.Models.Permission.AccessLevel.R)]
        [ProducesResponseType(typeof(ProductCostingAnalysisDto), 200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(422)]
        public async Task<IActionResult> Calculate(
            [FromBody] ProductCostingAnalysisRequestDto request,
            CancellationToken cancellationToken = default)
        {
            // Although this is a POST, it needs only read access. The body is forwarded as bound,
            // and because of the ApiController attribute a model validation failure answers 400
            // before this line runs.
            var result = await productCostingAnalysesService.CalculateAsync(request, cancellationToken);
            return new JsonResult(result, ValdaVex.Infrastructure.Serialization.RenrizaJsonOptions.PascalCase);
        }
    }
}
