/*
 * Binds the integer-key form of the generic navigation base to serial rows. The serials repository
 * supplies the rows, AbsEntry orders them, and the ParseKey override turns incoming key text into
 * an int before comparison.
 */
using BeasBusiness.Models.Serial;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Globalization;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Master-data navigation for Seriennummern — prev/next traversal of the
/// serial list, keyed by AbsEntry.
/// Integer-key variant of the base navigation chain.
/// </summary>
[ApiController]
[Route("api/system/navigation/serial-numbers")]
[Tags("Navigation")]
public class SerialNumbersNavigationController : BaseNavigationController<SerialDto, int>
{
    private readonly ISerialsRepository serialsService;

    public SerialNumbersNavigationController(ISerialsRepository serialsService)
    {
        this.serialsService = serialsService;
    }

    protected override IQueryable<SerialDto> GetQuery()
        => serialsService.Get();

    protected override Expression<Func<SerialDto, int>> GetKeySelector()
        => x => x.AbsEntry;

    /// <summary>
    /// NumberStyles.None accepts digits only. For example, "42" yields 42, while " 42", "+42", "-1"
    /// and anything above int.MaxValue fail and throw ArgumentException, as do null and empty keys.
    /// </summary>
    protected override int ParseKey(string key)
    {
        if (!int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out var absEntry))
            throw new ArgumentException($"Serial number navigation key '{key}' is not an AbsEntry.");

        return absEntry;
    }
}
