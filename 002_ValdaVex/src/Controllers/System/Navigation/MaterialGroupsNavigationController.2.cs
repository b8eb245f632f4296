using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for material groups
/// </summary>
[ApiController]
[Route("api/system/navigation/material-groups")]
[Tags("Navigation")]
public class MaterialGroupsNavigationController : BaseNavigationController<MaterialGroupDto>
{
    /// <summary>
    /// This controller only supplies the query and the string Code key to the base navigation.
    /// </summary>
    private readonly IMaterialGroupsRepository materialGroupsService;

    /// <summary>
    /// Initializes a new instance of the <see cref="MaterialGroupsNavigationController"/> class.
    /// </summary>
    /// <param name="materialGroupsService">The material groups service.</param>
    public MaterialGroupsNavigationController(IMaterialGroupsRepository materialGroupsService)
    {
        this.materialGroupsService = materialGroupsService;
    }

    /// <inheritdoc/>
    protected override IQueryable<MaterialGroupDto> GetQuery() => this.materialGroupsService.Get();

    /// <inheritdoc/>
    protected override global::System.Linq.Expressions.Expression<Func<MaterialGroupDto, string>> GetKeySelector() => x => x.Code;
}
