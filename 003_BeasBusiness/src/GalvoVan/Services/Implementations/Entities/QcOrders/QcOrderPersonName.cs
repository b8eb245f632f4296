using BeasBusiness.Data;
using BeasBusiness.Models.Personnel;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

/// <summary>
/// Resolves the acting user's personnel display name and personnel number for stamping a
/// module QC order. The SAP user is matched to an active personnel record by its internal
/// key; both values fall back to the user code when no such record exists, so a
/// web-initiated action is never unstamped.
/// </summary>
internal static class QcOrderPersonName
{
    private const short Active = 1;

    /// <summary>Resolves the personnel display name for the given user code.</summary>
    internal static async Task<string> ResolveAsync(BeasDbContext beasContext, string currentUser) =>
        (await ResolvePersonAsync(beasContext, currentUser)).Name;

    /// <summary>
    /// Resolves the acting user's personnel number (<see cref="QcPerson.Id"/>) and display
    /// name from one joined projection, falling back to the user code for both when the user
    /// is not an active personnel record. A missing active flag counts as active.
    /// </summary>
    internal static async Task<QcPerson> ResolvePersonAsync(BeasDbContext beasContext, string currentUser)
    {
        // The user key is cast to int? so it can be joined to the nullable personnel key.
        PersonRow? person = await beasContext.SapUsers
            .AsNoTracking()
            .Join(beasContext.Personnel.AsNoTracking(),
                user => user.InternalK,
                person => person.InternalK,
                (user, person) => new { user, person })
            .Where(row => row.user.UserCode == currentUser && (row.person.Aktiv ?? Active) == Active)
            .OrderBy(row => row.person.PersId)
            .Select(row => new PersonRow(row.person.PersId, row.person.DisplayName))
            .FirstOrDefaultAsync();

        // No matching active record gives the user code as both number and name.
        if (person is null)
            return new QcPerson(currentUser, currentUser);

        // A blank display name falls back to the user code; otherwise the padding is trimmed.
        string name = string.IsNullOrWhiteSpace(person.DisplayName)
            ? currentUser
            : person.DisplayName.Trim();
        return new QcPerson(person.PersId.Trim(), name);
    }

    /// <summary>The acting user's personnel number and personnel display name.</summary>
    internal sealed record QcPerson(string Id, string Name);

    private sealed record PersonRow(string PersId, string DisplayName);
}
