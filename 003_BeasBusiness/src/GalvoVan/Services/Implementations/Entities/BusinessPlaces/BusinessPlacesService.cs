using System.Linq.Expressions;
using GalvoVan.Mappings.Entities.BusinessPlaces;
using GalvoVan.Models.BusinessPlace;
using GalvoVan.Others.Exceptions;
using GalvoVan.Others.Expressions;
using GalvoVan.Others.OData;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Data;
using Microsoft.AspNetCore.OData.Results;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using GalvoVan.Models.User.Scope;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.BusinessPlaces;

/// <summary>
/// Concrete BusinessPlaces repository, registered via
/// <c>services.AddScoped&lt;IBusinessPlacesRepository, BusinessPlacesService&gt;()</c> in
/// AppConfigurations.
/// </summary>
public class BusinessPlacesService : IBusinessPlacesRepository
{
    /// <summary>
    /// The same context instance is shared with everything else resolved in this request scope.
    /// </summary>
    private readonly BriletroDbContext briletroContext;

    public BusinessPlacesService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
