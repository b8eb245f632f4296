using BeasBusiness.Data;
using BeasBusiness.Models.Batch;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Serials.SerialStocks;

/// <summary>
/// Holds only its context here; the query members live elsewhere.
/// </summary>
public class SerialStocksService : ISerialStocksRepository
{
    /// <summary>
    /// Marks serial-type reservations; no code shown here uses it.
    /// </summary>
    private const string SerialReservation = "S";

    private readonly BeasDbContext beasContext;

    public SerialStocksService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
