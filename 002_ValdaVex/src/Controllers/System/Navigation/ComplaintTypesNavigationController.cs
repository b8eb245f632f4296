using BeasBusiness.Models.ComplaintType;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigationscontroller für Beanstandungsarten.
/// </summary>
[ApiController]
[Route("api/system/navigation/complaint-types")]
[Tags("Navigation")]
public class ComplaintTypesNavigationController : BaseNavigationController<ComplaintTypeDto>
{
    /// <summary>
    /// Repository for complaint types; navigation uses the string Code as key, so no ParseKey
    /// override is needed.
    /// </summary>
    private readonly IComplaintTypesRepository complaintTypesService;

    /// <summary>
    /// Initialisiert eine neue Instanz der Klasse <see cref="ComplaintTypesNavigationController" />.
    /// </summary>
    /// <param name="complaintTypesService">Service für die Verwaltung von Beanstandungsarten.</param>
    public ComplaintTypesNavigationController(IComplaintTypesRepository complaintTypesService)
    {
        // Stored for GetQuery, called by the base class for each request.
        this.complaintTypesService = complaintTypesService;
    }

    /// <summary>
    /// Liefert die Datenquelle für die Navigation.
    /// </summary>
    protected override IQueryable<ComplaintTypeDto> GetQuery() => complaintTypesService.Get();

    /// <summary>
    /// Definiert den Schlüsselselektor für die Entität.
    /// </summary>
    protected override Expression<Func<ComplaintTypeDto, string>> GetKeySelector() => (x) => x.Code;
}
