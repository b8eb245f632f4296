using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for operation types
/// </summary>
[ApiController]
[Route("api/system/navigation/operation-types")]
[Tags("Navigation")]
public class OperationTypesNavigationController : BaseNavigationController<OperationTypeDto>
{
    /// <summary>
    /// This controller only supplies the query and the string Code key. The base class does the
    /// lookups.
    /// </summary>
    private readonly IOperationTypesRepository operationTypesService;

    /// <summary>
    /// Initializes a new instance of the <see cref="OperationTypesNavigationController"/> class.
    /// </summary>
    /// <param name="operationTypesService">The operation types service.</param>
    public OperationTypesNavigationController(IOperationTypesRepository operationTypesService)
    {
        this.operationTypesService = operationTypesService;
    }

    /// <inheritdoc/>
    protected override IQueryable<OperationTypeDto> GetQuery() => this.operationTypesService.Get();

    /// <inheritdoc/>
    protected override global::System.Linq.Expressions.Expression<Func<OperationTypeDto, string>> GetKeySelector() => x => x.Code;
}
