/*
 * Lists batch numbers with the item name taken from item master data. The left join keeps a batch
 * whose item code matches no item and leaves its name null.
 */
using LinqKit;
using BeasBusiness.Data;
using BeasBusiness.Models.BatchNumber;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.BatchNumbers;
public class BatchNumbersService : IBatchNumbersRepository
{
    /// <summary>
    /// AsExpandable lets LinqKit expand expressions added to this query. A missing system number
    /// becomes 0.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.BatchNumber.BatchNumberDto> Get() => from b in beasContext.BatchNumbers.AsNoTracking().AsExpandable() join i in beasContext.Items.AsNoTracking() on b.ItemCode equals i.ItemCode into items from item in items.DefaultIfEmpty() select new BatchNumberDto { AbsEntry = b.AbsEntry, ItemCode = b.ItemCode, ItemName = item != null ? item.ItemName : null, DistNumber = b.DistNumber, SysNumber = b.SysNumber ?? 0, MnfSerial = b.MnfSerial, Status = b.Status };
    private readonly BeasDbContext beasContext;

    public BatchNumbersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
