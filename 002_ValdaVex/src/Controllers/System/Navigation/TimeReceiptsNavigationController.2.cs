/*
 * Exposes time receipts through the int-keyed navigation base controller. The repository supplies
 * rows, SystemNumber is the key, and ParseKey converts string keys with int.Parse.
 */
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing time receipts resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/time-receipts")]
[Tags("Navigation")]
public class TimeReceiptsNavigationController : BaseNavigationController<TimeReceiptDto, int>
{
    private readonly ITimeReceiptsRepository timeReceiptsService;
    
    public TimeReceiptsNavigationController(ITimeReceiptsRepository timeReceiptsService)
    {
        this.timeReceiptsService = timeReceiptsService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<TimeReceiptDto> GetQuery()
    {
        return timeReceiptsService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<TimeReceiptDto, int>> GetKeySelector()
    {
        // ParseKey("1001") returns 1001, the same type as SystemNumber. int.Parse allows leading
        // or trailing spaces, but "1001a" throws FormatException.
        return x => x.SystemNumber;
    }

    /// <inheritdoc />
    protected override int ParseKey(string key) => int.Parse(key);
}
