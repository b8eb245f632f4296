using BeasBusiness.Data;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.MasterDataHeaders;

/// <summary>
/// The checks the quality, routing and access group headers share: the range of every status
/// flag, the order of the validity dates, the references that changed and the release and block stamps.
/// </summary>
internal static class HeaderRules
{
    /// <summary>The add-on's workplace station.</summary>
    internal const string WebStationId = "WEB";

    /// <summary>A flag with anything but 0 or 1 is rejected unless it equals the column's default.</summary>
    internal static void CheckFlags(params (string FieldName, int? Value, int? Default)[] flags)
    {
        // A null flag passes, and so does a value equal to the column's default. Every failing
        // flag is collected, so one exception reports them all.
        var errors = flags
            .Where(flag => flag.Value is not (null or 0 or 1) && flag.Value != flag.Default)
            .Select(flag => new FieldError(flag.FieldName, FieldRule.Range)
            {
                Min = 0,
                Max = 1,
                Value = flag.Value
            })
            .ToList();

        if (errors.Count > 0) throw new FieldValidationException(errors);
    }

    /// <summary>The valid-to date may not precede the valid-from date.</summary>
    internal static void CheckValidity(DateTime? from, DateTime? to)
    {
        // Only the dates are compared, so the same day with an earlier time is accepted. A missing
        // bound skips the check.
        if (from.HasValue && to.HasValue && to.Value.Date < from.Value.Date)
        {
            throw new LocalizedValidationException("QC_REFERENCES.VALID_TO_BEFORE_VALID_FROM",
                "The valid-to date cannot be earlier than the valid-from date.");
        }
    }

    /// <summary>
    /// Only references that changed are looked up, so a stored code that no longer exists does not
    /// block an edit of other fields. The checks run in order, and the first missing reference
    /// throws.
    /// </summary>
    internal static async Task CheckReferencesAsync(
        BeasDbContext db,
        (string? New, string? Current) forItemCode,
        (string? New, string? Current)? routingId,
        (string? New, string? Current) accessGroup)
    {
        // A cleared or unchanged item code needs no lookup.
        var item = Changed(forItemCode);

        if (item is not null && !await db.Items.AnyAsync(x => x.ItemCode == item))
        {
            throw FieldValidationException.ReferenceNotFound("ForItemCode", "ITEM", item);
        }

        // Routing is optional; when no routing pair is passed, the routing check is skipped.
        if (routingId is { } route && Changed(route) is { } routingCode
            && !await db.RoutingHeaders.AnyAsync(x => x.ItemCode == routingCode))
        {
            throw FieldValidationException.ReferenceNotFound("RoutingId", "ITEM_ROUTING", routingCode);
        }

        var group = Changed(accessGroup);
        if (group is not null && !await db.AccessGroups.AnyAsync(x => x.Code == group))
        {
            throw FieldValidationException.ReferenceNotFound("AccessGroup", "ACCESS_GROUP", group);
        }
    }

    /// <summary>An absent or blank code clears the column.</summary>
    internal static string? Code(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>The new code when it is set and differs from the stored one; otherwise null.</summary>
    private static string? Changed((string? New, string? Current) value)
    {
        // Null and blank both count as empty, and padding is ignored. For example, "A1 " against a
        // stored "A1" is no change.
        var newValue = (value.New ?? "").Trim();

        return newValue.Length > 0 && newValue != (value.Current ?? "").Trim() ? newValue : null;
    }

    /// <summary>
    /// The release stamp: a new release stamps the user, the workplace and the time; otherwise
    /// the stored stamp stays.
    /// </summary>
    internal static (string? User, string? Station, DateTime? At) ReleaseStamp(
        int? wasReleased,
        int? isReleased,
        (string? User, string? Station, DateTime? At) stored,
        string? user,
        DateTime now)
    {
        // The stamp is set only on the step to released, so saving an already released header
        // keeps the first release's user and time. A step back does not clear the stamp either.
        return isReleased == 1 && wasReleased != 1
            ? (user, WebStationId, now)
            : stored;
    }

    /// <summary>The like stamp for the block (no station column there).</summary>
    internal static (string? User, DateTime? At) BlockStamp(
        int? wasBlocked,
        int? isBlocked,
        (string? User, DateTime? At) stored,
        string? user,
        DateTime now)
    {
        // Blocking is stamped only on the change to blocked; unblocking keeps the stored stamp.
        return isBlocked == 1 && wasBlocked != 1
            ? (user, now)
            : stored;
    }
}
