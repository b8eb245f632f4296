/*
 * Converts document rows to DTOs and copies the editable fields back. ToDto takes the upload and
 * availability flags from the caller, since the row does not hold them. ApplyFields writes only
 * Info and CrossReference.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.Document;

namespace BeasBusiness.Mappings.Entities.Document
{
    internal static class DocumentMapper
    {
        /// <summary>
        /// Blank or whitespace-only text becomes null, so "" and "  " are handled alike. Other text
        /// loses its surrounding spaces, e.g. " A1 " gives "A1".
        /// </summary>
        private static string Trimmed(string value) =>
            string.IsNullOrWhiteSpace(value) ? null : value.Trim();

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

        public static void ApplyFields(DocumentDto dto, DocumentDB db)
        {
            db.Info = Trimmed(dto.Info);
            db.CrossReference = Trimmed(dto.CrossReference);
        }
    }
}
