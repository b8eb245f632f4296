using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcGroups;

/// <summary>
/// The single seam for "this QC group code must refer to an existing group". It takes the
/// calling service's <see cref="BeasDbContext"/> rather than resolving its own context.
/// </summary>
internal static class QcGroupExistence
{
    /// <summary>
    /// Throws <see cref="ValidationException"/> when <paramref name="groupId"/> is non-blank
    /// and matches no QC group. A blank/whitespace id is a no-op.
    /// </summary>
    internal static async Task EnsureExistsAsync(BeasDbContext beasContext, string groupId)
    {
        // Blank ids mean "no group" and are allowed, so only a non-blank id is looked up.
        if (string.IsNullOrWhiteSpace(groupId))
            return;

        // The lookup uses the trimmed id, so " G1 " matches group "G1", and the error message
        // shows the trimmed id.
        var trimmedGroupId = groupId.Trim();
        var exists = await beasContext.QcGroups
                                      .AnyAsync(x => x.Code == trimmedGroupId);
        if (!exists)
            throw new ValidationException($"QC Group '{trimmedGroupId}' does not exist.");
    }
}
