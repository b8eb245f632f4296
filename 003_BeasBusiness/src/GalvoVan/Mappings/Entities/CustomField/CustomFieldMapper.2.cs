/*
 * Converts custom field definitions between the database row, the DTO and the domain model.
 * FromDbToDto is an expression tree, so a LINQ query provider can translate it into a query
 * projection. The other two mappings are plain methods run in memory on one object at a time.
 * Together they form two paths: row to DTO, and DTO to domain to row. DataType is normalized to
 * lowercase, with "text" as the default, on both the row-to-DTO and DTO-to-domain steps.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.CustomField;

namespace BeasBusiness.Mappings.Entities.CustomField
{
    internal static class CustomFieldMapper
    {
        /// <summary>
        /// Name falls back to FieldName when Label is null or empty. For example, EntityName "
        /// Order ", FieldName "Qty " and a null Label give "Order - Qty", while Label "Amount"
        /// gives "Order - Amount". Code is FieldId in text form. A DataType of null becomes "text",
        /// and " Number" becomes "number".
        /// </summary>
        public static readonly Expression<Func<CustomFieldDB, CustomFieldDto>> FromDbToDto =
            db => new CustomFieldDto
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
        /// Optional strings are trimmed through ?. so null stays null, but a null SourceKind
        /// becomes empty. EntityName must be non-null. FieldName is set to empty whatever the DTO
        /// holds.
        /// </summary>
        public static CustomFieldDomain FromDtoToDomain(CustomFieldDto dto) => new()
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

        /// <summary>
        /// Values are copied as they stand with no trimming, so any normalization must already be
        /// done on the domain object.
        /// </summary>
        public static CustomFieldDB FromDomainToDb(CustomFieldDomain domain) => new()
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
