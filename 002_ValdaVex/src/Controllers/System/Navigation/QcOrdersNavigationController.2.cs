/*
 * Adapts QC orders to the navigation base controller, using a three-part string key joined from
 * ChargeId, DocumentNumber and NodeId.
 */
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing qc orders resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/qc-orders")]
[Tags("Navigation")]
public class QcOrdersNavigationController : BaseNavigationController<QcOrderDto>
{
    private readonly IQcOrdersRepository qcOrdersService;
    
    public QcOrdersNavigationController(IQcOrdersRepository qcOrdersService)
    {
        this.qcOrdersService = qcOrdersService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<QcOrderDto> GetQuery()
    {
        return qcOrdersService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<QcOrderDto, string>> GetKeySelector()
    {
        // DocumentNumber is turned to text with ToString before joining. ChargeId "B1", a
        // DocumentNumber whose ToString gives "15", and NodeId "N2" yield "B1~~15~~N2", and the
        // part order must stay fixed for keys to remain comparable.
        return x => x.ChargeId + "~~" + x.DocumentNumber.ToString() + "~~" + x.NodeId;
    }
}
