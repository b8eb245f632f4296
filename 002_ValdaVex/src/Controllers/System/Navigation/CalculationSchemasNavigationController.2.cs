/*
 * Exposes first, last, previous and next lookup over calculation schemas by their string Code.
 * GetQuery supplies the rows, and GetKeySelector supplies the key that the inherited endpoints
 * order by.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation API for CalculationSchemas entity
/// </summary>
[ApiController]
[Route("api/system/navigation/calculation-schemas")]
[Tags("Navigation")]
public class CalculationSchemasNavigationController : BaseNavigationController<CalculationSchemaDto>
{
    private readonly ICalculationSchemasRepository _calculationSchemasService;

    public CalculationSchemasNavigationController(ICalculationSchemasRepository calculationSchemasService)
    {
        _calculationSchemasService = calculationSchemasService;
    }

    protected override IQueryable<CalculationSchemaDto> GetQuery()
    {
        return _calculationSchemasService.Get();
    }

    protected override Expression<Func<CalculationSchemaDto, string>> GetKeySelector()
    {
        // First returns the smallest Code and last returns the largest. With no schemas, both
        // return 404.
        return x => x.Code;
    }
}
