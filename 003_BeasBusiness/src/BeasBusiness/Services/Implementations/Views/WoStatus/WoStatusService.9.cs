using BeasBusiness.Data;
using BeasBusiness.Enums.Sap;
using BeasBusiness.Models.Views.WorkOrderRoutingStatus;
using BeasBusiness.Models.WorkOrder.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Implementations.WorkOrders;
using BeasBusiness.Services.Repositories.Sap.Integrations;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Shared.Dto;
using BeasBusiness.Shared.Dto.WorkOrderDetails;
using BeasBusiness.Shared.Dto.WorkOrderStatus;
using BeasBusiness.Shared.Dto.Views;
using BeasBusiness.Shared.Dto.WorkOrders;
using BeasBusiness.Shared.Filtering;
using BeasBusiness.Others.Utils;
using BeasBusiness.Others.Utils.Formatters;
using BeasBusiness.Others.Variables;
using BeasBusiness.Others.Variables.Www;
using BeasBusiness.Others.Variables.WSAP;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Views.WoStatus
{
    public partial class WoStatusService : IWoStatusRepository
    {
        private readonly BeasDbContext _beasContext;

        // Constantes de estado de la WO. Mantenerlas en lugar de hardcodear numeros permite cambiar el orden de estados sin tocar la logica.
        private const int WoStatusNotStarted = 0;
        /// <summary>
        /// Grid filters compare against these numbers, so their values and their order must match
        /// what clients send as status filters.
        /// </summary>
        private const int WoStatusStarted = 1;
        private const int WoStatusInProgress = 2;
        private const int WoStatusCompleted = 3;

        // Solo se evalua la posicion master en el status de grid para cumplir con las reglas de negocio.
        private const string MasterPositionType = "master";

        // Tags de riesgo. Compartidos por el detalle y el grid
        private const string RiskTagDelayed = "delayed";
        /// <summary>
        /// These tags are shared by the detail and the grid, so renaming one changes both outputs.
        /// </summary>
        private const string RiskTagDelayAlert = "delayalert";
        private const string RiskTagQuantityRisk = "quantityrisk";
        private const string RiskTagBlocked = "blocked";

        private readonly ExpressionFilterMap<GridRow> _gridMap;

        public WoStatusService(BeasDbContext beasContext) : base()
        {
            _beasContext = beasContext;
            // The grid map is built with this context, so its subqueries run against the same
            // context as the grid query they are composed into.
            _gridMap = BuildGridMap(beasContext);
        }

        /// <summary>
        /// This returns an expression tree rather than a delegate so EF Core can translate each
        /// subquery into SQL for each grid row. Example: master ops (InWork, Closed) = (2,1),(0,0)
        /// gives 2; only (2,1),(2,1) gives 3; only (2,0) gives 1; none gives 0.
        /// </summary>
        private static Expression<Func<GridRow, int>> WoStatusExpression(BeasDbContext ctx)
        {
            // The Any check must come first: with no master routing rows the Count below is also
            // 0, so a position without routing would otherwise show as completed. The ternary
            // order sets the priority: completed, then in progress, then started, then not
            // started.
            return x =>
                // Tiene routing y todas sus operaciones estan terminadas y cerradas?
                ctx.WorkOrderRoutingStatus.Any(r =>
                    r.PositionType == MasterPositionType &&
                    r.DocEntry == x.Pos.DocEntry &&
                    r.LineNumber == x.Pos.LineNumber) &&
                ctx.WorkOrderRoutingStatus.Count(r =>
                    r.PositionType == MasterPositionType &&
                    r.DocEntry == x.Pos.DocEntry &&
                    r.LineNumber == x.Pos.LineNumber &&
                    (r.InWork != 2 || r.Closed != 1)) == 0 ?
                    // Todas las operaciones terminadas
                    WoStatusCompleted :
                    // Existe alguna operacion terminada o alguna en trabajo sin cerrar?
                    ctx.WorkOrderRoutingStatus.Any(r =>
                        r.PositionType == MasterPositionType &&
                        r.DocEntry == x.Pos.DocEntry &&
                        r.LineNumber == x.Pos.LineNumber &&
                        ((r.InWork == 2 && r.Closed == 1) || (r.InWork == 1 && r.Closed == 0))) ?
                        // Wo en progreso
                        WoStatusInProgress :
                        // Existe alguna operacion terminada sin cerrar?
                        ctx.WorkOrderRoutingStatus.Any(r =>
                            r.PositionType == MasterPositionType &&
                            r.DocEntry == x.Pos.DocEntry &&
                            r.LineNumber == x.Pos.LineNumber &&
                            r.InWork == 2 &&
                            r.Closed == 0) ?
                            // Wo empezada
                            WoStatusStarted :
                            // Wo no empezada
                            WoStatusNotStarted;
        }
    }
}
