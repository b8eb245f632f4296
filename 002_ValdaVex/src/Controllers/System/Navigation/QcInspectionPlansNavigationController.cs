/*
 * Navigates QC inspection plans by a composite string key built from item code and customer id,
 * and passes the repository query to BaseNavigationController<QcInspectionPlanDto>.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.QcInspectionPlan;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by QcInspectionPlan key.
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

    protected override IQueryable<QcInspectionPlanDto> GetQuery() => qcInspectionPlansService.Get();

    /// <summary>
    /// The key joins the two fields with "~~": ItemCode "A100" and CustomerId "C7" give "A100~~C7",
    /// so a key for one plan carries both parts in that form.
    /// </summary>
    protected override global::System.Linq.Expressions.Expression<Func<QcInspectionPlanDto, string>> GetKeySelector() => x => x.ItemCode + "~~" + x.CustomerId;
}
