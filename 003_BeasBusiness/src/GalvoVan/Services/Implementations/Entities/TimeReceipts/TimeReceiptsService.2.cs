using System.Data.Common;
using GalvoVan.Data;
using GalvoVan.Models.ReportsCommon;
using GalvoVan.Models.TimeReceipt;
using GalvoVan.Services.Repositories.Entities;
using GalvoVan.Services.Repositories.Printing;
using GalvoVan.Mappings.Entities.TimeReceipt;
using GalvoVan.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace GalvoVan.Services.Implementations.Entities.TimeReceipts
{
    /// <summary>
    /// Service class for TimeReceipts-related operations
    /// </summary>
    public partial class TimeReceiptsService : ITimeReceiptsRepository
    {
    }
}
