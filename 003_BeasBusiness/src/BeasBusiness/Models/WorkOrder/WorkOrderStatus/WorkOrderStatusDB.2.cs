/*
 * Work-order status entity that adds no members to BeasStatusDB and only attaches audit tagging
 * and the workorder-statuses permission resource.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.BeasStatus;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.WorkOrder.WorkOrderStatus;

[Auditable("WorkOrderStatus", Category = "Production")]
[PermissionResource("workorder-statuses", Module = "Work Orders", Category = "Production")]
internal class WorkOrderStatusDB : BeasStatusDB
{
}
