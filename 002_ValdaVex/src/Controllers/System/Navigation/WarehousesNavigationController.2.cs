/*
 * Binds warehouses to the navigation base controller under api/system/navigation/warehouses, with
 * the warehouses repository as the source and WhsCode as each warehouse's string key.
 */
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing warehouse resources in the system
/// </summary>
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
    
    /// <inheritdoc />
    protected override IQueryable<WarehouseDto> GetQuery()
    {
        // Get is called on each invocation and its query is passed on unchanged; this controller
        // adds no filtering.
        return warehousesRepository.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<WarehouseDto, string>> GetKeySelector()
    {
        return x => x.WhsCode;
    }
}
