using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
   public partial class CockpitService
   {
   }
}
