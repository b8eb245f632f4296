/*
 * Declares two private records for the partial WorkOrderPositionsService that group related values
 * under one name. SubAssemblyDefaults holds nullable defaults for warehouse, QC plan, schema and
 * WIP and variance accounts, plus a flag paired with an optional item account.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.WorkOrders.Explosion;
using BeasBusiness.Models.WorkOrder;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        private sealed partial record SubAssemblyDefaults
        {
        }

        private sealed partial record SubAssemblyDefaults(
            string? Warehouse,
            string? QcPlan,
            string? SchemaId,
            string? AccountWip,
            string? AccountVariance,
            bool SetsItemAccount,
            string? ItemAccount);

        /// <summary>
        /// Groups a work order header and position with affected numbers, related positions,
        /// materials, operations, tools, refresh and explosion results, and one captured timestamp;
        /// its lists stay mutable despite the record.
        /// </summary>
        private sealed record MergePreparation(string? NotNative, WorkOrderDB Header, WorkOrderPositionDB Position, List<int> Affected, List<WorkOrderPositionDB> Positions, List<WorkOrderMaterialDB> Materials, List<WorkOrderRoutingDB> Operations, List<WorkOrderRoutingTUPADB> Tools, StructureRefresh Merge, ExplosionResult Structure, DateTime Now);
    }
}
