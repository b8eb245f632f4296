using BeasBusiness.Models.Item.ItemGroup;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.ItemGroup;

// Expression<> Mapper para projeções LINQ (EF Core) diretamente no SQL
internal static class ItemGroupMapper
{
	/// <summary>
	/// Expression tree, not a delegate, so EF Core turns the projection into SQL; the null check
	/// becomes a CASE, and a null group name stays null instead of failing in Trim.
	/// </summary>
	public static readonly Expression<Func<ItemGroupDB, ItemGroupDto>> FromDbToDto = db => new ItemGroupDto
	{
		Code = db.GroupCode,

		Name = db.GroupName != null
			? db.GroupName.Trim()
			: null
	};
}
