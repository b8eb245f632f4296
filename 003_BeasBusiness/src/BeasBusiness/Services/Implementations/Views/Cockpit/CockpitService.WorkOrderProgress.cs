using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.Options;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderStates;
using BeasBusiness.Options;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
   public partial class CockpitService
   {
   }
}
