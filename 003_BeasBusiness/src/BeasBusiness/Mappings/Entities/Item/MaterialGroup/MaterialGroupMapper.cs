using BeasBusiness.Models.Item.MaterialGroup;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.MaterialGroup
{
    /// <summary>
    /// Kept as an expression tree so it can be composed into LINQ queries and translated by Entity
    /// Framework Core.
    /// </summary>
    internal static class MaterialGroupMapper
    {
        public static readonly Expression<Func<MaterialGroupDB, MaterialGroupDto>> FromDbToDto = db => new MaterialGroupDto
        {
            MaterialGroupCode = db.MaterialGroupCode,
            MaterialGroupDescription = db.MaterialGroupDescription,
            MaterialGroupName = db.MaterialGroupName
        };
    }
}
