using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
   public partial class CockpitService
   {
   }
}
