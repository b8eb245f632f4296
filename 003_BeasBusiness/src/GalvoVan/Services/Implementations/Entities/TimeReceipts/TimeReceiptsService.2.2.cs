using GalvoVan.Services.Repositories;
using System.Linq.Expressions;

namespace GalvoVan.Services.Implementations.Entities.TimeReceipts
{
    public partial class TimeReceiptsService : Repositories.Entities.ITimeReceiptsRepository
    {
    }
}
