/*
 * Projects a stored item property row into its DTO as an expression tree, copying Number and Name
 * unchanged with no trimming.
 */
using BeasBusiness.Models.ItemProperty;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.ItemProperty
{
    internal static class ItemPropertyMapper
    {
        public static readonly Expression<Func<ItemPropertyDB, ItemPropertyDto>> FromDbToDto = db => new ItemPropertyDto
        {
            Number = db.Number,
            Name = db.Name
        };
    }
}
