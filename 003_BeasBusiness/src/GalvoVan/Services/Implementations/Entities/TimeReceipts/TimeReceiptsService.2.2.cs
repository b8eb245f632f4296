using BeasBusiness.Services.Repositories;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts
{
    public partial class TimeReceiptsService : Repositories.Entities.ITimeReceiptsRepository
    {
    }
}
