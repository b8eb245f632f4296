/*
 * Navigates QC orders by their integer DocEntry, dropping rows that lack one and parsing incoming
 * keys strictly as unsigned digits.
 */
using System.Globalization;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.QcOrder;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by QcOrder key.
/// </summary>
[ApiController]
[Route("api/system/navigation/qc-orders")]
[Tags("Navigation")]
public class QcOrdersNavigationController : BaseNavigationController<QcOrderDto, int>
{
    private readonly IQcOrdersRepository qcOrdersService;

    public QcOrdersNavigationController(IQcOrdersRepository qcOrdersService)
    {
        this.qcOrdersService = qcOrdersService;
    }

    /// <summary>
    /// Removing rows with a null DocEntry here is what lets GetKeySelector read DocEntry!.Value
    /// without meeting a row that has no value.
    /// </summary>
    protected override IQueryable<QcOrderDto> GetQuery() => qcOrdersService.Get().Where(x => x.DocEntry != null);

    protected override global::System.Linq.Expressions.Expression<Func<QcOrderDto, int>> GetKeySelector() => x => x.DocEntry!.Value;

    /// <summary>
    /// NumberStyles.None allows digits only: "42" gives 42, while " 42", "+42", "-1" and numbers
    /// above int.MaxValue throw an ArgumentException that names the key.
    /// </summary>
    protected override int ParseKey(string key) => int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out var docEntry)
        ? docEntry
        : throw new ArgumentException($"QC order navigation key '{key}' is not a DocEntry.");
}
