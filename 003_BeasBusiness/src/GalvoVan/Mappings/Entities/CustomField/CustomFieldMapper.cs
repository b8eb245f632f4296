/*
 * Converts custom field definitions between a database row, a DTO and a domain object. The
 * row-to-DTO mapping is an expression tree, so a query provider can translate it; it builds a
 * display Name, exposes FieldId as a string Code, trims key text and lowercases DataType with a
 * "text" default. The DTO-to-domain step trims optional strings null-safely. The domain-to-row
 * step copies values exactly as given.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Mappings.Entities.CustomField
{
    internal static class CustomFieldMapper
    {
        /// <summary>
        /// Name falls back to FieldName when Label is null or empty. For example, EntityName "Order
        /// ", FieldName " Qty" and a null Label give "Order - Qty", while Label "Quantity " gives
        /// "Order - Quantity". Label itself stays untrimmed, and DataType " TEXT" or null both
        /// become "text".
        /// </summary>
        public static readonly Expression<Func<CustomFieldDB, CustomFieldDto>> FromDbToDto = db =>
            new CustomFieldDto
            {
                Code = db.FieldId.ToString(),
                Name = (db.Label == null || db.Label == "")
                    ? db.EntityName.Trim() + " - " + db.FieldName.Trim()
                    : db.EntityName.Trim() + " - " + db.Label.Trim(),
                FieldId = db.FieldId,
                EntityName = db.EntityName.Trim(),
                FieldName = db.FieldName.Trim(),
                Label = db.Label,
                SourceKind = db.SourceKind.Trim(),
                SourceColumn = db.SourceColumn,
                RelatedNav = db.RelatedNav,
                Aggregation = db.Aggregation,
                Formula = db.Formula,
                DataType = (db.DataType ?? "text").Trim().ToLowerInvariant(),
                Visible = db.Visible,
                VisibleInEditView = db.VisibleInEditView,
                Editable = db.Editable,
                MaxLength = db.MaxLength
            };

        /// <summary>
        /// The ?. operators leave absent optional values as null, while SourceKind becomes an empty
        /// string and DataType becomes "text".
        /// </summary>
        public static CustomFieldDomain FromDtoToDomain(CustomFieldDto dto)
        {
            return new CustomFieldDomain
            {
                FieldId = dto.FieldId,
                EntityName = dto.EntityName.Trim(),
                FieldName = string.Empty,
                Label = dto.Label?.Trim(),
                SourceKind = (dto.SourceKind ?? string.Empty).Trim(),
                SourceColumn = dto.SourceColumn?.Trim(),
                RelatedNav = dto.RelatedNav?.Trim(),
                Aggregation = dto.Aggregation?.Trim(),
                Formula = dto.Formula?.Trim(),
                DataType = (dto.DataType ?? "text").Trim().ToLowerInvariant(),
                Visible = dto.Visible,
                VisibleInEditView = dto.VisibleInEditView,
                Editable = dto.Editable
            };
        }

        /// <summary>
        /// Copies each value as it stands without trimming, so any normalization has to happen
        /// before this call.
        /// </summary>
        public static CustomFieldDB FromDomainToDb(CustomFieldDomain domain)
        {
            return new CustomFieldDB
            {
                EntityName = domain.EntityName,
                FieldName = domain.FieldName,
                Label = domain.Label,
                SourceKind = domain.SourceKind,
                SourceColumn = domain.SourceColumn,
                RelatedNav = domain.RelatedNav,
                Aggregation = domain.Aggregation,
                Formula = domain.Formula,
                DataType = domain.DataType,
                Visible = domain.Visible,
                VisibleInEditView = domain.VisibleInEditView,
                Editable = domain.Editable,
                MaxLength = domain.MaxLength
            };
        }
    }
}
