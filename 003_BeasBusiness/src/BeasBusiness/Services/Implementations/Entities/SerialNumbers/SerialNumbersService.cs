using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.SerialNumbers;

/// <summary>
/// Holds only its database context here; the queries it serves are not in this body.
/// </summary>
public class SerialNumbersService : ISerialNumbersRepository
{
    private readonly BeasDbContext beasContext;
    public SerialNumbersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
