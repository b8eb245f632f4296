using BeasBusiness.Models.Cockpit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
   public partial class CockpitService
   {
   }
}
