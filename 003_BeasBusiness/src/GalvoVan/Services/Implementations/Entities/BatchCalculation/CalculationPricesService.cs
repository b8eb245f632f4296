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
/// Service for calculation prices, holding only the database context.
/// </summary>
public class CalculationPricesService : ICalculationPricesRepository
{
    private readonly BriletroDbContext briletroContext;
    public CalculationPricesService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
