using BeasBusiness.Models.Item.MaterialGroup;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.MaterialGroup
{
    /// <summary>
    /// Hand-written, single source of truth for converting an <see cref="MaterialGroupDB"/>
    /// into an <see cref="MaterialGroupDto"/>.
    ///
    /// <para><b>Select vs. project.</b> Use <see cref="FromDbToDto"/> with EF
    /// <c>.Select()</c> to translate the whole expression into SQL — then EF only
    /// reads the columns the projection actually uses, so an unselected (possibly
    /// corrupt) column is never materialised and never fails the query.</para>
    /// <para>Do NOT use it with <c>.ToList().Select()</c>: <c>ToList()</c>
    /// materialises the <em>entity</em> first, which fails before the projection
    /// ever runs if any selected or unselected column can't be converted.</para>
    /// </summary>
    internal static class MaterialGroupMapper
    {
        /// <summary>
        /// Keep this a plain object initialiser over mapped columns. A method call or an unmapped
        /// member here would stop EF translating it to SQL. The query would then fall back to
        /// loading the entity, which is what the projection exists to avoid.
        /// </summary>
        public static readonly Expression<Func<MaterialGroupDB, MaterialGroupDto>> FromDbToDto =
            dbData => new MaterialGroupDto
            {
                ItemGroup     = dbData.ItemGroup,
                TextWholeCalc = dbData.TextWholeCalc,
                TechnicalData = dbData.TechnicalData
            };
    }
}
