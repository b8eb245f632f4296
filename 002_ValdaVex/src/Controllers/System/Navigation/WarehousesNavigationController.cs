/*
 * Serves warehouse navigation through the inherited navigation controller. It supplies an injected
 * repository's query and each warehouse's WhsCode as the string key, with no key parsing
 * overridden, unlike the integer-keyed time-receipt controller.
 */
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Entities;
namespace ValdaVex.Controllers.System.Navigation;

[ApiController]
[Route("api/system/navigation/warehouses")]
[Tags("Navigation")]
public class WarehousesNavigationController : BaseNavigationController<WarehouseDto>
{
    private readonly IWarehousesRepository warehousesRepository;

    public WarehousesNavigationController(IWarehousesRepository warehousesRepository)
    {
        this.warehousesRepository = warehousesRepository;
    }

    protected override IQueryable<WarehouseDto> GetQuery() => warehousesRepository.Get();

    protected override Expression<Func<WarehouseDto, string>> GetKeySelector() => x => x.WhsCode;
}
