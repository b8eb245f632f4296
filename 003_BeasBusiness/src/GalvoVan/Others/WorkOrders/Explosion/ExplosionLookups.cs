/*
 * Serves the explosion's price and unit-conversion lookups by wrapping two existing services. The
 * constructor builds a PkValuation from the database context, settings and item-price service, and
 * keeps the units-of-measure repository. Price requests go to the valuation. Conversion requests
 * go to the repository with the item's dimensions, density and UoM group.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;

namespace BeasBusiness.Others.WorkOrders.Explosion;

// The explosion's catalogue access, delegated to the code that owns it: prices through
// the valuation, conversions through the units-of-measure repository.
internal sealed class ExplosionLookups : IExplosionLookups
{
	private readonly PkValuation _valuation;
	private readonly IUnitsOfMeasureRepository _unitsOfMeasure;

	public ExplosionLookups(
		BeasDbContext beasContext,
		ISystemSettingsRepository settings,
		IUnitsOfMeasureRepository unitsOfMeasure,
		ISapItemPriceService itemPrices)
	{
		// Each lookups instance builds its own valuation over the context it is given.
		_valuation = new PkValuation(beasContext, settings, itemPrices);
		_unitsOfMeasure = unitsOfMeasure;
	}

	/// <summary>
	/// The UoM group is always NoUomGroup, and only the Price of the determination's result is
	/// returned.
	/// </summary>
	public async Task<decimal> PriceAsync(string valuationType, string itemCode, string warehouse, decimal quantity, string cardCode, CancellationToken ct) =>
		(await _valuation.PriceDeterminationAsync(valuationType, itemCode, string.Empty, NoUomGroup, warehouse, ct, quantity, cardCode, false)).Price;

	// The UoM-group value passed to the price determination.
	const long NoUomGroup = -99;

	// Only a defined conversion is returned.
	public async Task<(decimal Multiplier, decimal Converted)?> ConvertAsync(
		string fromUnit, string toUnit, decimal? length, decimal? width, decimal? height, decimal? density,
		int? uomGroupEntry, decimal quantity, CancellationToken ct)
	{
		var result = await _unitsOfMeasure.QtyConversionAsync(new QtyConversionRequest
		{
			FromUom = fromUnit,
			ToUom = toUnit,
			Length = length,
			Width = width,
			Height = height,
			Density = density,
			UgpEntry = uomGroupEntry,
			Quantity = quantity,
		});
		// Factor becomes Multiplier and the result's Quantity becomes Converted; when Defined is
		// false the caller gets null.
		return result.Defined ? (result.Factor, result.Quantity) : null;
	}
}
