/*
 * Defines a single projection from database production type records to their DTO form, held as an
 * expression tree rather than a delegate, so it can be handed to IQueryable.Select for a query
 * provider to translate, or compiled for in-memory use.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.ProductionType;

namespace BeasBusiness.Mappings.Entities.ProductionType;

internal static class ProductionTypeMapper
{
    /// <summary>
    /// Only Code is changed on the way: Trim drops padding, so "AB  " becomes "AB". Every other
    /// property is copied unchanged. If compiled and run in memory, a null Code throws.
    /// </summary>
    public static readonly Expression<Func<ProductionTypeDB, ProductionTypeDto>> FromDbToDto = db => new ProductionTypeDto
	{
		Code = db.Code.Trim(),
		Description = db.Description,
		TimeCalculate = db.TimeCalculate ,
		Locked = db.Locked ,
		OverheadCosts = db.OverheadCosts ,
		WipDiff = db.WipDiff ,
		PlanningOrder = db.PlanningOrder ,
		BitmapClose = db.BitmapClose,
		BitmapLock = db.BitmapLock,
		ColorNumber = db.ColorNumber ,
		Invisible = db.Invisible ,
		EditInWorkOrder = db.EditInWorkOrder ,
		ProjectOrder = db.ProjectOrder ,
		ProductionValuation = db.ProductionValuation,
		ProductionValuation2 = db.ProductionValuation2,
		PostingPriceMethod = db.PostingPriceMethod,
		ExpandAll = db.ExpandAll ,
		PostInPrice = db.PostInPrice ,
		PostInBatchManually = db.PostInBatchManually ,
		ProductionPostingType = db.ProductionPostingType,
		UDF1 = db.UDF1,
		UDF2 = db.UDF2,
		UDF3 = db.UDF3,
		UDF4 = db.UDF4,
		CanCreateForLockedVersion = db.CanCreateForLockedVersion ,
		CreatedTimestamp = db.CreatedTimestamp ,
		CreatedUser = db.CreatedUser,
		ModifiedTimestamp = db.ModifiedTimestamp ,
		ModifiedUser = db.ModifiedUser
	};
}
