/*
 * Marks each document entry as available or not. Empty references are unavailable, and http and
 * https links always count as available. Any other reference takes the answer the attachments
 * repository gives for the entry at the same position.
 */
using BeasBusiness.Services.Repositories.System;

namespace BeasBusiness.Services.Implementations.Entities.Resources.ResourceDocuments;

internal static class ResourceDocumentAvailability
{
    public static async Task ApplyAsync(List<Models.Resource.ResourceDocumentEntryDto> entries, ISapAttachmentsRepository attachments)
    {
        if (entries == null || entries.Count == 0) return;

        // The untrimmed references, nulls included, are sent in list order, and the result is read
        // back by index.
        var existence = await attachments.CheckExistenceAsync(entries.Select(e => e.CrossRef).ToList());

        for (var i = 0; i < entries.Count; i++)
        {
            var crossRef = entries[i].CrossRef?.Trim() ?? string.Empty;
            if (crossRef.Length == 0)
            {
                entries[i].Available = false;
                continue;
            }

            entries[i].Available = IsWebLink(crossRef) ? true : existence[i];
        }
    }

    private static bool IsWebLink(string reference) =>
        reference.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
        reference.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
}
