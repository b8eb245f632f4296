/*
 * Exposes QC inspection plans through the navigation base controller, keyed by a composite string
 * joined from ItemCode and CustomerId.
 */
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing qc inspection plans resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/qc-inspection-plans")]
[Tags("Navigation")]
public class QcInspectionPlansNavigationController : BaseNavigationController<QcInspectionPlanDto>
{
    private readonly IQcInspectionPlansRepository qcInspectionPlansService;
    
    public QcInspectionPlansNavigationController(IQcInspectionPlansRepository qcInspectionPlansService)
    {
        this.qcInspectionPlansService = qcInspectionPlansService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<QcInspectionPlanDto> GetQuery()
    {
        return qcInspectionPlansService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<QcInspectionPlanDto, string>> GetKeySelector()
    {
        // The parts are joined with "~~", so ItemCode "A100" and CustomerId "C7" give "A100~~C7".
        // When compiled and run in memory, a null part becomes an empty string, so a null
        // CustomerId gives "A100~~".
        return x => x.ItemCode + "~~" + x.CustomerId;
    }
}
