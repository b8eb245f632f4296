using GalvoVan.Data;
using GalvoVan.Mappings.Entities.BatchCalculation;
using GalvoVan.Models.BatchCalculation;
using GalvoVan.Others.Exceptions;
using GalvoVan.Others.Shared.Common.HanaUdos;
using GalvoVan.Others.Shared.Common.HanaUdos.ServiceProcedures;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Services.Repositories.Entities.HanaUdos.ServiceProcedures;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace GalvoVan.Services.Implementations.Entities.BatchCalculation;
/// <summary>
/// Service for batch calculation headers, built only with the database context.
/// </summary>
public class BatchCalculationHeadersService : IBatchCalculationHeadersRepository
{
    private readonly BriletroDbContext briletroContext;
    public BatchCalculationHeadersService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
