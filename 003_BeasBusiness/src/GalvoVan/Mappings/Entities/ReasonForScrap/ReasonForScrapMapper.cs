/*
 * Defines an expression tree that turns a scrap-reason database row into its DTO, copying each
 * column across unchanged except the identifier. Because it is an Expression rather than a
 * compiled delegate, it can be handed to IQueryable.Select, so a LINQ provider can fold the
 * projection into the query itself.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.ReasonForScrap;

namespace BeasBusiness.Mappings.Entities.ReasonForScrap;

/// <summary>
/// Expression converter from the database entity to the DTO.
/// Usage:
///     IQueryable.Select(<entityNameInSingularForm>Mapper.FromDbToDto)
/// </summary>
internal static class ReasonForScrapMapper
{
    /// <summary>
    /// ScrapId is the only value reshaped: surrounding whitespace is trimmed, so a stored "A1  "
    /// reaches the DTO as "A1". Every other property, including the audit fields, passes through as
    /// stored.
    /// </summary>
    public static readonly Expression<Func<ReasonForScrapDB, ReasonForScrapDto>> FromDbToDto = db => new ReasonForScrapDto
    {
        ScrapId = db.ScrapId.Trim(),
        Description = db.Description,
        Active = db.Active,
        LockDescription = db.LockDescription,
        CheckQuantity = db.CheckQuantity,
        FilterProductionType = db.FilterProductionType,
        FilterResourceId = db.FilterResourceId,
        FilterPersonId = db.FilterPersonId,
        BitmapName = db.BitmapName,
        Color = db.Color,
        UDF1 = db.UDF1,
        UDF2 = db.UDF2,
        UDF3 = db.UDF3,
        UDF4 = db.UDF4,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser
    };
}
