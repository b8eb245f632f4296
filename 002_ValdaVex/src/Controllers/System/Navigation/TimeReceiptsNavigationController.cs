/*
 * Serves time-receipt navigation through the inherited navigation controller. It supplies an
 * injected repository's query and uses SystemNumber as an integer key.
 */
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Services.Repositories.Entities;
namespace ValdaVex.Controllers.System.Navigation;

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

    protected override IQueryable<TimeReceiptDto> GetQuery() => timeReceiptsService.Get();

    protected override Expression<Func<TimeReceiptDto, int>> GetKeySelector() => x => x.SystemNumber;

    /// <summary>
    /// int.Parse throws FormatException on text like "abc" and OverflowException past the int
    /// range, such as "3000000000".
    /// </summary>
    protected override int ParseKey(string key) => int.Parse(key);
}
