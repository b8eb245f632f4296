/*
 * Builds document DTOs from rows and writes the DTO's editable text fields back onto an existing
 * row.
 */
using BeasBusiness.Models.Document;

namespace BeasBusiness.Mappings.Entities.Document
{
    internal static class DocumentMapper
    {
        /// <summary>
        /// Null or whitespace-only text becomes null, so blank and missing values look the same;
        /// other text loses surrounding spaces.
        /// </summary>
        private static string? Trimmed(string? value) =>
            string.IsNullOrWhiteSpace(value) ? null : value.Trim();

        /// <summary>
        /// isUpload and available come from the caller, not from the row.
        /// </summary>
        public static DocumentDto ToDto(DocumentDB db, bool isUpload, bool available) => new()
        {
            Type = db.Type.Trim(),
            Identifier = db.Identifier.Trim(),
            Number = db.Number,
            Info = Trimmed(db.Info),
            CrossReference = Trimmed(db.CrossReference),
            IsUpload = isUpload,
            Available = available,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

        /// <summary>
        /// Only Info and CrossReference change; every other column on the row stays as it was.
        /// </summary>
        public static void ApplyFields(DocumentDto dto, DocumentDB db)
        {
            db.Info = Trimmed(dto.Info);
            db.CrossReference = Trimmed(dto.CrossReference);
        }
    }
}
