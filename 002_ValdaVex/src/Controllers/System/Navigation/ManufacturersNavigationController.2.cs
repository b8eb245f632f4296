using BeasBusiness.Models.Manufacturer;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for manufacturers
/// </summary>
[ApiController]
[Route("api/system/navigation/manufacturers")]
[Tags("Navigation")]
public class ManufacturersNavigationController : BaseNavigationController<ManufacturerDto, int>
{
    /// <summary>
    /// This controller uses the int-keyed base class, so manufacturers are ordered numerically by
    /// Code.
    /// </summary>
    private readonly IManufacturersRepository manufacturersService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ManufacturersNavigationController"/> class.
    /// </summary>
    /// <param name="manufacturersService">The manufacturers service.</param>
    public ManufacturersNavigationController(IManufacturersRepository manufacturersService)
    {
        this.manufacturersService = manufacturersService;
    }

    /// <inheritdoc/>
    protected override IQueryable<ManufacturerDto> GetQuery() => this.manufacturersService.Get();

    /// <inheritdoc/>
    protected override global::System.Linq.Expressions.Expression<Func<ManufacturerDto, int>> GetKeySelector() => x => x.Code;

    /// <inheritdoc/>
    protected override int ParseKey(string key) => int.Parse(key);
}
