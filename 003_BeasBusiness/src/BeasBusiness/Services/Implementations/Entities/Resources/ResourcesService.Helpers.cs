using System.Linq.Expressions;
using BeasBusiness.Mappings.Entities.ChangeLog;
using BeasBusiness.Models.ChangeLog;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Resources;

/// <summary>
/// Members the other parts of ResourcesService call and that stood nowhere, written from their callers.
/// </summary>
public partial class ResourcesService
{
    /// <summary>Change-log type (BEAS_AENDERUNG.TYP) of resource rows, keyed by the resource code in KENNUNG1.</summary>
    private const string ResourceChangeLogType = "aplatz";

    /// <summary>The modes UpdateCostElementsAsync accepts by name.</summary>
    internal enum UpdateCostElementsMode
    {
        All,
        EmptyOnly
    }

    /// <summary>Database strings of CHAR columns come padded; null reads as an empty string.</summary>
    internal static string TrimSqlServerStringFromDatabase(string? value) => value?.Trim() ?? string.Empty;

    /// <summary>Change-log entries written for one resource.</summary>
    internal IQueryable<ChangeLogEntryDto> BuildChangeLogResources(string code)
    {
        var trimmed = code.Trim();
        return beasContext.ChangeLogs.AsNoTracking()
            .Where(c => c.Type == ResourceChangeLogType && c.Identifier1.Trim() == trimmed)
            .Select(ChangeLogMapper.FromDbToDto);
    }

    /// <summary>Open operations of open work-order positions that run on the resource.</summary>
    internal IQueryable<ResourceDispatchDto> BuildMainResourceDispatchQuery(string code) =>
        beasContext.WorkOrderRoutings.AsNoTracking()
            .Where(o => o.ResourceId == code && o.Closed == false && o.Position != null && o.Position.Closed == false)
            .Select(DispatchFromOperation);

    /// <summary>Open operations of open work-order positions that use the resource as a tool or further resource.</summary>
    internal IQueryable<ResourceDispatchDto> BuildToolResourceDispatchQuery(string code) =>
        beasContext.WorkOrderRoutingTools.AsNoTracking()
            .Where(t => t.ToolCode == code)
            .Join(beasContext.WorkOrderRoutings.AsNoTracking(),
                t => new { t.DocEntry, t.LineNumber, t.PosId },
                o => new { o.DocEntry, o.LineNumber, o.PosId },
                (t, o) => o)
            .Where(o => o.Closed == false && o.Position != null && o.Position.Closed == false)
            .Select(DispatchFromOperation);

    /// <summary>Trims the padded codes of dispatch rows and orders them by start, document, line and operation.</summary>
    internal static IEnumerable<ResourceDispatchDto> NormalizeDispatches(IEnumerable<ResourceDispatchDto> rows) =>
        OrderDispatchRows(rows.Select(d =>
        {
            d.Resource = d.Resource?.Trim();
            d.ItemCode = d.ItemCode?.Trim();
            d.CustomerCode = d.CustomerCode?.Trim();
            d.SalesOrder = d.SalesOrder?.Trim();
            return d;
        }));

    private static readonly Expression<Func<WorkOrderRoutingDB, ResourceDispatchDto>> DispatchFromOperation = o => new ResourceDispatchDto
    {
        DocEntry = o.DocEntry,
        LineNumber = o.LineNumber,
        OperationSequenceInternal = o.PosId,
        Resource = o.ResourceId,
        Description = o.Description,
        SalesOrder = o.Position!.Header != null ? o.Position.Header.SalesOrder : null,
        CustomerCode = o.Position.Header != null ? o.Position.Header.CustomerId : null,
        CustomerName = o.Position.Header != null ? o.Position.Header.CustomerName : null,
        ItemCode = o.Position.ItemCode,
        ItemName = o.Position.ItemName,
        Quantity = o.Position.QuantityPlanned,
        PositionUom = o.Position.UnitOfMeasureCode,
        Project = o.Position.Project,
        Din = o.Position.Din,
        RawMaterial = o.Position.RawMaterialId,
        MatchCode = o.Position.MatchCode,
        DrawingNumber = o.Position.DrawingNumber,
        TotalStartDate = o.TotalStartDate,
        StartDate = o.StartDate,
        EndDate = o.EndDate,
        TotalEndDate = o.TotalEndDate
    };
}
