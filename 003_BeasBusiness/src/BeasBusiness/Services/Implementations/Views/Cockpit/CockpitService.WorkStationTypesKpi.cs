using BeasBusiness.Models.Cockpit;
using BeasBusiness.Others.Utils.GeneralFormatters;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
   public partial class CockpitService
   {
   }
}
