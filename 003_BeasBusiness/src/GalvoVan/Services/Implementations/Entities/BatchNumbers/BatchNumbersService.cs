using BeasBusiness.Data;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BatchNumbers;
/// <summary>
/// Implements the batch number repository over the HANA database context; only the constructor is
/// shown here, so the context is its one held dependency.
/// </summary>
public class BatchNumbersService : IBatchNumbersRepository
{
    private readonly BeasDbContext beasContext;

    public BatchNumbersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
