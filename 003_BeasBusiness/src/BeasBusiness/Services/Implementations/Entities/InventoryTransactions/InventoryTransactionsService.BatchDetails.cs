/*
 * Looks up an item's batch or serial record by item code and number. When no record exists but a
 * receipt date is given, it builds a provisional new record instead. The item's management flags
 * decide which table is queried, and batch management is checked before serial management. The
 * provisional path gets its expiry data from ResolveSystemBatchExpiryDateAsync and, for batches
 * only, its status from NewBatchStatusAsync.
 */
using BeasBusiness.Models.InventoryTransaction;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.InventoryTransactions;

public partial class InventoryTransactionsService: IInventoryTransactionsRepository  {
  public async Task<InventoryTransactionBatchDetailsDto?> GetBatchDetailsAsync(string itemCode, string batchNumber,
  		DateTime? receiptDate=null, InventoryTransactionNewBatchContextDto? receipt=null, CancellationToken ct=default)
  	{
  	 	// Null inputs become empty strings. An empty code finds no item and throws below, and an
  	 	// empty number blocks the provisional path.
  	 	var code = (itemCode??"").Trim();
  	 	var number = (batchNumber??"").Trim();
  	 	
  		var item = await (
  			from i in beasContext.Items.AsNoTracking()
  			where i.ItemCode==code
  			select new { i.ManageBatchNumbers, i.ManageSerialNumbers }
  		).FirstOrDefaultAsync(ct);
  		
  		if (item == null)
  			throw new EntityNotFoundException("ITEM", code);
  		
  		InventoryTransactionBatchDetailsDto? dto=null;
  		
  		// An item flagged for both batches and serials is looked up only in BatchNumbers.
  		if (IsYes(item.ManageBatchNumbers))
  		{
  			dto = await
  			(from b in beasContext.BatchNumbers.AsNoTracking()
  				where b.ItemCode==code && b.DistNumber==number
  				select new InventoryTransactionBatchDetailsDto
  				{
  					BatchNumber=b.DistNumber??"",
  					IsSerial=false,
  					Attribute1=b.MnfSerial,
  					Attribute2=b.LotNumber,
  					Status=b.Status,
  					AdmissionDate=b.InDate,
  					ManufacturingDate=b.MnfDate,
  					ExpirationDate=b.ExpDate,
  					Location=b.Location,
  					Notes=b.Notes,
  					Version=b.Version
  				}).FirstOrDefaultAsync(ct);
  		}
  		else if (IsYes(item.ManageSerialNumbers))
  		{
  			// Serial rows map no Status, so it stays null in this result.
  			dto = await
  			(from s in beasContext.SerialNumbers.AsNoTracking()
  				where s.ItemCode==code && s.DistNumber==number
  				select new InventoryTransactionBatchDetailsDto
  				{
  					BatchNumber=s.DistNumber??"",
  					IsSerial=true,
  					Attribute1=s.MnfSerial,
  					Attribute2=s.LotNumber,
  					AdmissionDate=s.InDate,
  					ManufacturingDate=s.MnfDate,
  					ExpirationDate=s.ExpDate,
  					Location=s.Location,
  					Notes=s.Notes,
  					Version=s.Version
  				}).FirstOrDefaultAsync(ct);
  		}
  		if (dto!=null) return dto;
  		
  		var isBatch=IsYes(item.ManageBatchNumbers);
  		// A provisional record needs a receipt date, a non-empty number and a batch- or
  		// serial-managed item. Items with neither flag always fall through to the throw.
  		if (receiptDate.HasValue && number!="" && (isBatch || IsYes(item.ManageSerialNumbers)))
  		{
  			// Only the date part is kept, so a receipt at 14:30 on a given day counts as that day.
  			var date=receiptDate.Value.Date;
  		 	var (exp, days, rule) = await ResolveSystemBatchExpiryDateAsync(code, date, ct);
  				
  				return new InventoryTransactionBatchDetailsDto
  				{
  					BatchNumber=number,
  					IsSerial=!isBatch,
  					IsNew=true,
  					Status=isBatch?await NewBatchStatusAsync(code, number, date, receipt!, ct):null,
  					AdmissionDate=date,
  					ExpirationDate=exp,
  					ExpirationDays=days,
  					ExpirationRule=rule
  				};
  		}
  		
  		throw new EntityNotFoundException("BATCH_OR_SERIAL_NUMBER", code, number);
  	}
}
