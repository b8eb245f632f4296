/*
 * Projects a stored item group row into its DTO as an expression tree.
 */
using BeasBusiness.Models.Item.ItemGroup;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.ItemGroup
{
    internal static class ItemGroupMapper
    {
        /// <summary>
        /// A null GroupName stays null, but a blank one trims to an empty string rather than null.
        /// </summary>
        public static readonly Expression<Func<ItemGroupDB, ItemGroupDto>> FromDbToDto = db => new ItemGroupDto
        {
            Code = db.GroupCode,
            Name = db.GroupName != null ? db.GroupName.Trim() : null
        };
    }
}
