/*
 * Builds the origin tree of one MRP detail line in a scenario. GetAsync hands
 * MrpOriginTree.BuildAsync a ScenarioSource, and the source answers each lookup by running one of
 * this service's queries. The queries are untracked IQueryable reads of MrpDetail, work order
 * positions, purchase orders and items; none of them runs until ScenarioSource materializes it.
 * Children are found by matching a parent's "(id)" inside CrossReference. Lines that are work
 * orders or purchases resolve to their source document. A scenario or line that yields no tree
 * ends in EntityNotFoundException.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.MrpDetail;
using BeasBusiness.Models.Views.MrpOrigin;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Mrp;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Views.MrpOrigins;

/// <summary>
/// Proyeccion <c>Origen</c>: el arbol se lee tal y como quedo <c>MrpDetail</c>.
///
/// El enlace padre-hijo no se inventa: es la cadena <c>CrossReference</c>,
/// que lleva el "(id)" de la linea padre.
/// </summary>
public partial class MrpOriginsService : IMrpOriginsRepository
{
    /// <summary>Las originadoras por entrada son dos: orden de fabricacion ('F') y orden de compra ('B').</summary>
    private const string WorkOrderLine = "F";

    /// <summary>
    /// La cabecera de una OF viaja como linea de lista 0.
    /// </summary>
    private const int WorkOrderPositionLine = 0;
    /// <summary>
    /// Art value of purchase lines; PurchaseLineId also requires the OPOR table reference and a
    /// positive purchase inflow.
    /// </summary>
    private const string PurchaseLine = "B";

    /// <summary>
    /// Tabla de referencia de las lineas de pedido de compra.
    /// </summary>
    private const string PurchaseOrderTable = "OPOR";

    /// <summary>
    /// Shared by every query below; all of them add AsNoTracking, so nothing read here is
    /// change-tracked.
    /// </summary>
    private readonly BeasDbContext beasContext;

    public MrpOriginsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    /// <summary>
    /// A null tree from the builder becomes EntityNotFoundException, so callers get either a tree
    /// or that exception, never null.
    /// </summary>
    public async Task<MrpOriginTreeDto> GetAsync(
        int scenarioId, int lineId, CancellationToken cancellationToken)
    {
        MrpOriginTreeDto? tree = await MrpOriginTree.BuildAsync(
            new ScenarioSource(this, scenarioId), lineId, cancellationToken);

        // The exception carries both keys, so a missing scenario and a missing line inside an
        // existing scenario are reported the same way.
        return tree ?? throw new EntityNotFoundException("MRP_SCENARIO", [scenarioId, lineId]);
    }

    // ------------------------------------------------------------------
    // Lecturas de MrpDetail.
    // Actuan sobre IQueryable, no abren sesion.
    // ------------------------------------------------------------------

    internal IQueryable<MrpOriginLine> Line(int scenarioId, int id)
    {
        // Ordering by Position makes FirstOrDefault in ScenarioSource pick the lowest Position
        // when several rows share this Id in the scenario.
        IQueryable<MrpDetailDB> line = Details(scenarioId)
            .Where(detail => detail.Id == id);

        // WithItem left-joins the item master, so a line whose ItemCode has no item row is still
        // returned, with null item fields.
        return WithItem(line.OrderBy(detail => detail.Position));
    }

    internal IQueryable<MrpOriginLine> Descendants(int scenarioId, int id)
    {
        // La referencia cruzada de los hijos lleva "(id)" de este padre.
        string link = $"({id})";

        // For id 42 the link is "(42)", and any row whose CrossReference contains "(42)" counts as
        // a child. The parentheses keep "(142)" from matching. Rows with a null CrossReference are
        // excluded first, and children come back grouped by BomLine, then by Position.
        IQueryable<MrpDetailDB> lines = Details(scenarioId)
            .Where(detail => detail.CrossReference != null && detail.CrossReference.Contains(link))
            .OrderBy(detail => detail.BomLine)
            .ThenBy(detail => detail.Position);

        return WithItem(lines);
    }

    /// <summary>Id de la linea de cabecera de una orden de fabricacion en la posicion dada.</summary>
    internal IQueryable<int?> WorkOrderLineId(int scenarioId, int workOrder, int position)
    {
        // The query projects Id as nullable, so FirstOrDefaultAsync returns null rather than 0
        // when no header row matches. The lowest Position wins when there is more than one match.
        return Details(scenarioId)
            .Where(detail => detail.Art == WorkOrderLine
                && detail.WorkOrder == workOrder
                && detail.WorkOrderPosition == position
                && detail.BomLine == WorkOrderPositionLine)
            .OrderBy(detail => detail.Position)
            .Select(detail => detail.Id);
    }

    /// <summary>Id de la linea de compra de un pedido 'DocEntry-LineNum'.</summary>
    internal IQueryable<int?> PurchaseLineId(int scenarioId, int docEntry, int lineNum)
    {
        // A null TableRef becomes an empty string before trimming, so it never equals OPOR. Lines
        // with zero or negative PurchaseInflow are skipped, so only purchase lines that add supply
        // are found.
        return Details(scenarioId)
            .Where(detail => detail.Art == PurchaseLine
                && (detail.TableRef ?? string.Empty).Trim() == PurchaseOrderTable
                && detail.PurchaseInflow > 0m
                && detail.DocEntry == docEntry
                && detail.LineNum == lineNum)
            .OrderBy(detail => detail.Position)
            .Select(detail => detail.Id);
    }

    /// <summary>La posicion de una orden de fabricacion como documento de origen.</summary>
    internal IQueryable<MrpOriginDocument> WorkOrderDocument(int workOrder, int position)
    {
        // Not filtered by scenario: the document comes from the live work order position, and the
        // sales order and customer come through its Header navigation.
        return beasContext.WorkOrdersPositions
            .AsNoTracking()
            .Where(pos => pos.DocEntry == workOrder && pos.LineNumber == position)
            .Select(pos => new MrpOriginDocument
            {
                ItemCode = pos.ItemCode,
                ItemName = pos.ItemName,
                DrawingNumber = pos.DrawingNumber,
                Quantity = pos.QuantityPlanned,
                InventoryUom = pos.UnitOfMeasureCode,
                OrderNumber = pos.Header.SalesOrder,
                DocNum = pos.DocEntry,
                CardName = pos.Header.CustomerName
            });
    }

    /// <summary>La linea 'DocEntry-LineNum' de un pedido de compra como documento de origen.</summary>
    internal IQueryable<MrpOriginDocument> PurchaseOrderDocument(int docEntry, int lineNum)
    {
        // The inner Join drops a purchase line whose order header is missing. The GroupJoin with
        // DefaultIfEmpty keeps lines without an item master row. Description and drawing number on
        // the line take precedence, with the item master used only when the line's value is null.
        // The unit of measure always comes from the item.
        return beasContext.PurchaseOrderLines
            .AsNoTracking()
            .Where(line => line.DocEntry == docEntry && line.LineNum == lineNum)
            .Join(beasContext.PurchaseOrders.AsNoTracking(),
                line => line.DocEntry, order => order.DocEntry, (line, order) => new { line, order })
            .GroupJoin(beasContext.Items.AsNoTracking(),
                joined => joined.line.ItemCode, item => item.ItemCode, (joined, items) => new { joined, items })
            .SelectMany(j => j.items.DefaultIfEmpty(), (j, item) => new MrpOriginDocument
            {
                ItemCode = j.joined.line.ItemCode,
                ItemName = j.joined.line.ItemDescription ?? (item != null ? item.ItemName : null),
                DrawingNumber = j.joined.line.DrawingNumber ?? (item != null ? item.DrawingNumber : null),
                Quantity = j.joined.line.Quantity,
                InventoryUom = item != null ? item.InventoryUoMCode : null,
                DocNum = j.joined.order.DocNum,
                CardName = j.joined.order.CardName
            });
    }

    // ------------------------------------------------------------------
    // Base
    // ------------------------------------------------------------------

    private IQueryable<MrpDetailDB> Details(int scenarioId)
    {
        // Every MrpDetail read passes through here, which keeps all lines and links inside one
        // scenario.
        return beasContext.MrpDetails
            .AsNoTracking()
            .Where(detail => detail.ScenarioId == scenarioId);
    }

    /// <summary>
    /// La linea con su articulo.
    /// </summary>
    private IQueryable<MrpOriginLine> WithItem(IQueryable<MrpDetailDB> details)
    {
        // GroupJoin plus SelectMany with DefaultIfEmpty is the LINQ left-join form that EF Core
        // translates. Text columns are trimmed so Art, Icon, ItemCode, Name and Info come back
        // without surrounding spaces. Info2, Info3 and the rest are copied unchanged.
        return details
            .GroupJoin(
                beasContext.Items.AsNoTracking(),
                detail => detail.ItemCode,
                itemRow => itemRow.ItemCode,
                (detail, items) => new { detail, items })
            .SelectMany(
                joined => joined.items.DefaultIfEmpty(),
                (joined, item) => new MrpOriginLine
                {
                    Id = joined.detail.Id,
                    Art = joined.detail.Art != null ? joined.detail.Art.Trim() : null,
                    Icon = joined.detail.IconName != null ? joined.detail.IconName.Trim() : null,
                    ItemCode = joined.detail.ItemCode != null ? joined.detail.ItemCode.Trim() : null,
                    ItemName = item != null ? item.ItemName : null,
                    InventoryUom = item != null ? item.InventoryUoMCode : null,
                    DrawingNumber = item != null ? item.DrawingNumber : null,
                    Name = joined.detail.Name != null ? joined.detail.Name.Trim() : null,
                    Info = joined.detail.Info != null ? joined.detail.Info.Trim() : null,
                    Info2 = joined.detail.Info2,
                    Info3 = joined.detail.Info3,
                    ProductionInflow = joined.detail.ProductionInflow,
                    PurchaseInflow = joined.detail.PurchaseInflow,
                    SalesDemand = joined.detail.SalesDemand,
                    ProductionOutflow = joined.detail.ProductionOutflow,
                    Reservation = joined.detail.Reservation,
                    DemandQty = joined.detail.DemandQty,
                    CoveredQty = joined.detail.CoveredQty,
                    Date = joined.detail.Date,
                    RequirementDate = joined.detail.RequirementDate,
                    Project = joined.detail.Project,
                    CrossReference = joined.detail.CrossReference,
                    Coverage = joined.detail.Coverage,
                    WorkOrder = joined.detail.WorkOrder,
                    WorkOrderPosition = joined.detail.WorkOrderPosition,
                    BomLine = joined.detail.BomLine,
                    DocEntry = joined.detail.DocEntry,
                    LineNum = joined.detail.LineNum
                });
    }

    /// <summary>
    /// Fuente del arbol de origen sobre un escenario concreto.
    /// </summary>
    private sealed class ScenarioSource : IMrpOriginSource
    {
        /// <summary>
        /// Fixes the scenario id once, so the tree builder asks for lines by id only and cannot mix
        /// scenarios.
        /// </summary>
        private readonly MrpOriginsService _service;
        private readonly int _scenarioId;

        public ScenarioSource(MrpOriginsService service, int scenarioId)
        {
            _service = service;
            _scenarioId = scenarioId;
        }

        /// <summary>
        /// Each member runs exactly one query from the service and returns null when nothing
        /// matches.
        /// </summary>
        public Task<MrpOriginLine?> LineAsync(int id, CancellationToken cancellationToken)
        {
            return _service.Line(_scenarioId, id).FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// Awaited because Task&lt;List&lt;T&gt;&gt; does not convert to
        /// Task&lt;IReadOnlyList&lt;T&gt;&gt;, unlike the single-result members, which return their
        /// task directly.
        /// </summary>
        public async Task<IReadOnlyList<MrpOriginLine>> DescendantsAsync(
            int id, CancellationToken cancellationToken)
        {
            return await _service.Descendants(_scenarioId, id).ToListAsync(cancellationToken);
        }

        public Task<int?> WorkOrderLineIdAsync(
            int workOrder, int position, CancellationToken cancellationToken)
        {
            return _service.WorkOrderLineId(_scenarioId, workOrder, position)
                .FirstOrDefaultAsync(cancellationToken);
        }

        public Task<int?> PurchaseLineIdAsync(
            int docEntry, int lineNum, CancellationToken cancellationToken)
        {
            return _service.PurchaseLineId(_scenarioId, docEntry, lineNum)
                .FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// The document lookups ignore _scenarioId, because the work order and purchase order
        /// tables are not scenario-scoped.
        /// </summary>
        public Task<MrpOriginDocument?> WorkOrderAsync(
            int workOrder, int position, CancellationToken cancellationToken)
        {
            return _service.WorkOrderDocument(workOrder, position)
                .FirstOrDefaultAsync(cancellationToken);
        }

        public Task<MrpOriginDocument?> PurchaseOrderAsync(
            int docEntry, int lineNum, CancellationToken cancellationToken)
        {
            return _service.PurchaseOrderDocument(docEntry, lineNum)
                .FirstOrDefaultAsync(cancellationToken);
        }
    }
}
