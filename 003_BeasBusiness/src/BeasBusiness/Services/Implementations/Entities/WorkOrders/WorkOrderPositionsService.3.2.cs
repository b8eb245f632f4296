/*
 * Reports whether a work order position, identified by document entry and line number, has
 * dependent records, by running five separate existence checks against the Beas context and
 * returning the results as flags in one DTO. Two of the checks first load item codes from the SAP
 * item master by item group, then filter Beas rows by those codes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    /// <summary>
    /// Every query is no-tracking and only reads, so the method changes no data, and ct is passed
    /// to each query.
    /// </summary>
    public async Task<WorkOrderPositionDeleteCheckDto> CheckCanDeleteWorkOrderPositionAsync(int docEntry, int lineNumber, CancellationToken ct = default)
    {
        await using var beasDb = await BeasContext.CreateAsync();
        var sapDb = SapContext.Create();

        // Because && binds tighter than ||, a row matches either on MrpItemType "S" alone, or on
        // RecType 2 together with a null WoitemId.
        var hasChildAndNotInvoiceToHour = await beasDb.RcpTimes.AsNoTracking().AnyAsync(_ =>
            _.DocEntry == docEntry && _.LineNum == lineNumber &&
            (_.MrpItemType == "S" || _.RecType == 2 && _.WoitemId == null), ct);

        // The codes are loaded into a list because they come from a different context, and the
        // list is then used as a Contains filter inside the Beas query.
        var invoiceToHourItemCodes = await sapDb.OITM.AsNoTracking().Where(__ =>
            __.ItmsGrpCod == 103 ||
            __.ItmsGrpCod == 117 || __.ItmsGrpCod == 124).Select(__ => __.ItemCode).ToListAsync(ct);
        // This uses the same filter as the previous check plus the item code restriction, so
        // whenever this flag is true the previous flag is true as well.
        var hasChildAndInvoiceToHour = await beasDb.RcpTimes.AsNoTracking().AnyAsync(_ =>
            _.DocEntry == docEntry && _.LineNum == lineNumber &&
            (_.MrpItemType == "S" || _.RecType == 2 && _.WoitemId == null) &&
            invoiceToHourItemCodes.Contains(_.ItemCode), ct);

        var hasBatchTransactions = await beasDb.TransactionsMasters.AsNoTracking().AnyAsync(_ =>
            _.TransactionsDetails.Any(__ => __.BatchNumber != null) && _.TransactionType == "WydIzRozch" &&
            _.OrderWorkId == docEntry && _.OrderWorkLineNr == lineNumber, ct);

        // This drops the batch-number condition of the previous check, so it is true whenever that
        // check is true.
        var hasNormalTransactions = await beasDb.TransactionsMasters.AsNoTracking().AnyAsync(_ =>
            _.TransactionType == "WydIzRozch" && _.OrderWorkId == docEntry && _.OrderWorkLineNr == lineNumber, ct);

        var realTransactionItemCodes = await sapDb.OITM.AsNoTracking().Where(__ => __.ItmsGrpCod == 103 || __.ItmsGrpCod == 117 ||
                                                                                  __.ItmsGrpCod == 124 || __.ItmsGrpCod == 129 ||
                                                                                  __.ItmsGrpCod == 107).Select(__ => __.ItemCode)
            .ToListAsync(ct);
        // For each transaction, only the item code of its first detail row is compared against the
        // list of codes from five item groups.
        var hasRealTransactions =
            await beasDb.TransactionsMasters.AsNoTracking()
                .AnyAsync(_ =>
                        _.TransactionType == "PobranieZasobowDoProdukcji" && _.OrderWorkId == docEntry &&
                        _.OrderWorkLineNr == lineNumber &&
                        realTransactionItemCodes
                            .Contains(_.TransactionsDetails.FirstOrDefault().ItemCode), ct);

        return new WorkOrderPositionDeleteCheckDto
        {
            HasChildAndNotInvoiceToHour = hasChildAndNotInvoiceToHour,
            HasChildAndInvoiceToHour = hasChildAndInvoiceToHour,
            HasBatchTransactions = hasBatchTransactions,
            HasNormalTransactions = hasNormalTransactions,
            HasRealTransactions = hasRealTransactions
        };
    }
}
