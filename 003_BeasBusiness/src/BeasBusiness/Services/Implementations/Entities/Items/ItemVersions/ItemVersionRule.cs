/*
 * Checks an incoming item version against the versions on file for one item. A blank or unchanged
 * version passes without a query; otherwise the method returns the stored value or throws a
 * reference error.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.ItemVersions
{
    internal static class ItemVersionRule
    {
        internal static async Task<string> KnownVersionAsync(
            BeasDbContext context, string itemCode, string storedVersion, string incomingVersion)
        {
            var version = incomingVersion?.Trim() ?? "";

            // After trimming, a blank or unchanged version returns the raw incoming value
            // untouched: " B " against stored "B" comes back as " B ", and null stays null.
            if (version.Length == 0 || version == (storedVersion?.Trim() ?? ""))
            {
                return incomingVersion;
            }

            var on_file = await context.ItemVersions
                .AsNoTracking()
                .Where(candidate => candidate.ItemCode == itemCode && candidate.Version == version)
                .Select(candidate => candidate.Version)
                .FirstOrDefaultAsync();

            return on_file ?? throw FieldValidationException.ReferenceNotFound(
                "Version", RecordType.ITEM_VERSION, version);
        }
    }
}
