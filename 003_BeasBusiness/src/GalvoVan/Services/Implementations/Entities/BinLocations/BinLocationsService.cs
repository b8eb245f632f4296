using System.Linq.Expressions;
using GalvoVan.Mappings.Entities.BinLocations;
using GalvoVan.Models.BinLocation;
using GalvoVan.Others.Exceptions;
using GalvoVan.Others.Expressions;
using GalvoVan.Others.OData;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Data;
using Microsoft.AspNetCore.OData.Results;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using GalvoVan.Models.User.Scope;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.BinLocations;

/// <summary>
/// Concrete BinLocations repository, registered via
/// <c>services.AddScoped&lt;IBinLocationsRepository, BinLocationsService&gt;()</c> in
/// AppConfigurations.
/// </summary>
public class BinLocationsService : IBinLocationsRepository
{
    /// <summary>
    /// One context per request; this service holds no state of its own.
    /// </summary>
    private readonly BriletroDbContext briletroContext;

    public BinLocationsService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
