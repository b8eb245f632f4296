/*
 * Implements IBinLocationsRepository, holding only the injected BeasDbContext for its members to
 * query.
 */
using System.Linq.Expressions;
using BeasBusiness.Mappings.Entities.BinLocations;
using BeasBusiness.Models.BinLocation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Expressions;
using BeasBusiness.Others.OData;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Data;
using Microsoft.AspNetCore.OData.Results;
using Microsoft.AspNetCore.OData.Routing.Controllers;
using BeasBusiness.Models.User.Scope;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BinLocations;

/// <summary>
/// Concrete BinLocations repository, registered via
/// <c>services.AddScoped&lt;IBinLocationsRepository, BinLocationsService&gt;()</c> in
/// AppConfigurations.
/// </summary>
public class BinLocationsService : IBinLocationsRepository
{
    /// <summary>
    /// Context supplied once at construction; this class never disposes it.
    /// </summary>
    private readonly BeasDbContext beasContext;

    /// <summary>
    /// The context is the only dependency, passed in by the container that resolves
    /// IBinLocationsRepository.
    /// </summary>
    public BinLocationsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
