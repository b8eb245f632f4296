/*
 * Exposes first, last, previous and next lookup over bill of material headers by ItemCode. It uses
 * the string-key base, whose ParseKey passes the given key through unchanged.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation API for BillOfMaterialHeaders entity
/// </summary>
[ApiController]
[Route("api/system/navigation/bill-of-material-headers")]
[Tags("Navigation")]
public class BillOfMaterialHeadersNavigationController : BaseNavigationController<BillOfMaterialHeaderDto>
{
    private readonly IBillOfMaterialHeadersRepository _billOfMaterialHeadersService;

    public BillOfMaterialHeadersNavigationController(IBillOfMaterialHeadersRepository billOfMaterialHeadersService)
    {
        _billOfMaterialHeadersService = billOfMaterialHeadersService;
    }

    protected override IQueryable<BillOfMaterialHeaderDto> GetQuery()
    {
        return _billOfMaterialHeadersService.Get();
    }

    protected override Expression<Func<BillOfMaterialHeaderDto, string>> GetKeySelector()
    {
        // With keys A100, A200 and B050, next of A200 returns B050. Next of B050 returns 404,
        // because no larger key is left.
        return x => x.ItemCode;
    }
}
