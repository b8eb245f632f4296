using GalvoVan.Data;
using GalvoVan.Mappings.Entities.Batches;
using GalvoVan.Mappings.Entities.BatchNumbers;
using GalvoVan.Models.BatchNumber;
using GalvoVan.Others.Shared.Common.HanaUdos;
using GalvoVan.Others.Shared.Common.HanaUdos.ServiceProcedures;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Services.Repositories.Entities.HanaUdos.ServiceProcedures;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.BatchNumbers;
/// <summary>
/// Implements the batch number repository over the HANA database context; only the constructor is
/// shown here, so the context is its one held dependency.
/// </summary>
public class BatchNumbersService : IBatchNumbersRepository
{
    private readonly BriletroDbContext briletroContext;

    public BatchNumbersService(BriletroDbContext briletroContext)
    {
        this.briletroContext = briletroContext;
    }
}
