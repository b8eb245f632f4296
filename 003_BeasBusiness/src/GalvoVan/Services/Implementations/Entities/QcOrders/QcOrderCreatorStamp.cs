using BeasBusiness.Data;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.SapUser;
using BeasBusiness.Others.Shared;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

/// <summary>
/// Who creates a module QC order: <c>PersonId</c> is the acting user's personnel number and
/// <c>InternalKey</c> the SAP user's <c>InternalK</c>. The station identification
/// (<c>Station</c>, <c>VersionInfo</c>, <c>BeasVersion</c>) is stamped here as well.
/// </summary>
internal static class QcOrderCreatorStamp
{
    /// <summary>The station value a web-created order carries.</summary>
    private const string WebStationId = "WEB";

    // Widths of the columns the values are written into, for truncating rather than throwing.
    private const int PersonIdLength = 20;
    /// <summary>
    /// A value longer than its column is cut to this width, e.g. a 60-character version keeps its
    /// first 50 characters.
    /// </summary>
    private const int VersionInfoLength = 50;
    private const int BeasVersionLength = 30;

    /// <summary>
    /// Resolves the creator stamp for the acting user. An acting user that is not a SAP user
    /// yields a null <c>InternalKey</c> rather than failing the create.
    /// </summary>
    internal static async Task<Creator> ResolveAsync(BeasDbContext beasContext, string currentUser)
    {
        // The personnel number falls back to the user code, so it is never empty for a known
        // caller.
        QcOrderPersonName.QcPerson person = await QcOrderPersonName.ResolvePersonAsync(beasContext, currentUser);
        // The SAP user lookup is separate from the personnel join, so a user with no active
        // personnel record still gets its internal key.
        short? internalKey = await beasContext.SapUsers
            .AsNoTracking()
            .Where(user => user.UserCode == currentUser)
            .Select(user => user.InternalK)
            .FirstOrDefaultAsync();

        // The short key is widened to int; a missing SAP user leaves it null instead of failing
        // the create.
        return new Creator(Fit(person.Id, PersonIdLength), internalKey is null ? null : internalKey.Value);
    }

    /// <summary>Stamps the creator identity and the basic station identification onto the order being created.</summary>
    internal static void Apply(QcOrderDB order, Creator creator)
    {
        order.PersonId = creator.PersonId;
        order.InternalKey = creator.InternalKey;
        // Every order stamped here is marked as created on the web station.
        order.Station = WebStationId;
        order.VersionInfo = Fit(AppVersion.Current, VersionInfoLength);
        order.BeasVersion = Fit(AppVersion.Current, BeasVersionLength);
    }

    /// <summary>
    /// Truncates rather than throws; values within the width are returned unchanged.
    /// </summary>
    private static string Fit(string value, int length) => value.Length <= length ? value : value[..length];

    /// <summary>The creator identity stamped onto a new module order.</summary>
    internal sealed record Creator(string PersonId, int? InternalKey);
}
