/*
 * Left-joins serial numbers to items by ItemCode, so a serial without a matching item still
 * appears with a null item; AsExpandable lets LinqKit inline the mapper expression invoked inside
 * the query so it translates.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.SerialNumbers;

public class SerialNumbersService : ISerialNumbersRepository
{
    public IQueryable<global::BeasBusiness.Models.SerialNumber.SerialNumberDto> Get() => from s in beasContext.SerialNumbers.AsNoTracking().AsExpandable() join i in beasContext.Items.AsNoTracking() on s.ItemCode equals i.ItemCode into items from item in items.DefaultIfEmpty() select global::BeasBusiness.Mappings.Entities.SerialNumber.SerialNumberMapper.FromDbToDto.Invoke(s, item);
    private readonly BeasDbContext beasContext;
    public SerialNumbersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
