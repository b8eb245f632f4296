/*
 * Binds the generic navigation base to repair types. The repository query is the row set to walk,
 * and the string Code is the ordering and comparison key.
 */
using BeasBusiness.Models.RepairType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Master-data navigation for Repair Types (Reparaturartens) — prev/next
/// traversal of the repair-type list, keyed by Code.
/// </summary>
[ApiController]
[Route("api/system/navigation/repair-types")]
[Tags("Navigation")]
public class RepairTypesNavigationController : BaseNavigationController<RepairTypeDto>
{
    private readonly IRepairTypesRepository repairTypesService;

    public RepairTypesNavigationController(IRepairTypesRepository repairTypesService)
    {
        this.repairTypesService = repairTypesService;
    }

    /// <summary>
    /// Returns the repository query unfiltered, so every repair type it yields takes part in
    /// navigation.
    /// </summary>
    protected override IQueryable<RepairTypeDto> GetQuery()
        => repairTypesService.Get();

    /// <summary>
    /// Kept as an expression tree so it can be composed into the IQueryable from GetQuery.
    /// </summary>
    protected override Expression<Func<RepairTypeDto, string>> GetKeySelector()
        => x => x.Code;
}
