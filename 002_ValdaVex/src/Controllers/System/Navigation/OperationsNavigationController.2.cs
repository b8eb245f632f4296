using BeasBusiness.Models.Operation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for operations
/// </summary>
[ApiController]
[Route("api/system/navigation/operations")]
[Tags("Navigation")]
public class OperationsNavigationController : BaseNavigationController<OperationDto>
{
    /// <summary>
    /// This controller only supplies the query and the string Code key to the base navigation.
    /// </summary>
    private readonly IOperationsRepository operationsService;

    /// <summary>
    /// Initializes a new instance of the <see cref="OperationsNavigationController"/> class.
    /// </summary>
    /// <param name="operationsService">The operations service.</param>
    public OperationsNavigationController(IOperationsRepository operationsService)
    {
        this.operationsService = operationsService;
    }

    /// <inheritdoc/>
    protected override IQueryable<OperationDto> GetQuery() => this.operationsService.Get();

    /// <inheritdoc/>
    protected override global::System.Linq.Expressions.Expression<Func<OperationDto, string>> GetKeySelector() => x => x.Code;
}
