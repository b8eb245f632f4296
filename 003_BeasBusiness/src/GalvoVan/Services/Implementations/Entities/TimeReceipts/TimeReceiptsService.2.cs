using System.Data.Common;
using BeasBusiness.Data;
using BeasBusiness.Models.ReportsCommon;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Printing;
using BeasBusiness.Mappings.Entities.TimeReceipt;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts
{
    /// <summary>
    /// Service class for TimeReceipts-related operations
    /// </summary>
    public partial class TimeReceiptsService : ITimeReceiptsRepository
    {
    }
}
