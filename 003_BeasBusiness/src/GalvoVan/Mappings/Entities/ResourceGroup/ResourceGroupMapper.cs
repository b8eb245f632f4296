/*
 * Projects a resource group row into its DTO as an expression tree, for use in LINQ queries.
 */
using System.Linq.Expressions;

using BeasBusiness.Models.ResourceGroup;

namespace BeasBusiness.Mappings.Entities.ResourceGroup;
internal static class ResourceGroupMapper
{
	/// <summary>
	/// Only Code is trimmed. Description, the audit fields and the UDF fields are copied unchanged.
	/// </summary>
	public static readonly Expression<Func<ResourceGroupDB, ResourceGroupDto>> FromDbToDto =
		db => new ResourceGroupDto
		{
			Code = db.Code.Trim(),
			Description = db.Description,
			CreatedTimestamp = db.CreatedTimestamp,
			CreatedUser = db.CreatedUser,
			ModifiedTimestamp = db.ModifiedTimestamp,
			ModifiedUser = db.ModifiedUser,
			OptimizedSort = db.OptimizedSort,
			BitmapId= db.BitmapId,
			ColorId = db.ColorId,
			UDF1 = db.UDF1,
			UDF2 = db.UDF2,
			UDF3 = db.UDF3,
			UDF4 = db.UDF4,
		};
}
