/*
 * Builds a read-only query that left-joins each calculation header to the work-order position with
 * the same DocEntry and LineNumber. It projects each pair into a DTO: missing quantities become
 * zero, minute counts become hours, and flag columns become booleans.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderCalculationHeader;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderCalculationHeaders;

/// <summary>
/// Reads the calculation headers of work-order positions, with the unit of measure of the position.
/// </summary>
public class WorkOrderCalculationHeadersService : IWorkOrderCalculationHeadersRepository
{
    private readonly BeasDbContext beasContext;

    public WorkOrderCalculationHeadersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// Because the join is a left join, a header with no matching position is still returned, and
    /// its Uom is then null.
    /// </summary>
    public IQueryable<WorkOrderCalculationHeaderDto> Get() =>
        from h in beasContext.WorkOrderCalculationHeaders.AsNoTracking()
        join p in beasContext.WorkOrdersPositions.AsNoTracking()
            on new { h.DocEntry, h.LineNumber } equals new { p.DocEntry, p.LineNumber } into positions
        from position in positions.DefaultIfEmpty()
        select new WorkOrderCalculationHeaderDto
        {
            // PlannedTimeMinutes 90 gives PlannedTimeHours 1.5. Overhead is true only for the
            // exact value "J". IsClosed is true only when CloseCalculation equals 1. A position
            // unit code of " PC " becomes "PC".
            DocEntry = h.DocEntry,
            LineNumber = h.LineNumber,
            CalcNrId = h.CalcNrId,
            CalcHeaderId = h.CalcHeaderId,
            SchemaId = h.SchemaId,
            CalcTypeId = h.CalcTypeId,
            CalcDate = h.CalcDate,
            Info = h.Info,
            Valuation = h.Valuation,
            ValuationType = h.ValuationType,
            ValuationFrom = h.ValuationFrom,
            ValuationTo = h.ValuationTo,
            PlannedQuantity = h.PlannedQuantity ?? 0m,
            ActualQuantity = h.ActualQuantity ?? 0m,
            PlannedTimeHours = (h.PlannedTimeMinutes ?? 0m) / 60m,
            ActualTimeHours = (h.ActualTimeMinutes ?? 0m) / 60m,
            Overhead = h.Overhead == "J",
            ReceiptQuantity = h.ReceiptQuantity ?? 0m,
            NewReceiptQuantity = h.NewReceiptQuantity ?? 0m,
            PastReceiptQuantity = h.PastReceiptQuantity ?? 0m,
            IsClosed = h.CloseCalculation == 1,
            Uom = position != null && position.UnitOfMeasureCode != null ? position.UnitOfMeasureCode.Trim() : null,
        };
}
