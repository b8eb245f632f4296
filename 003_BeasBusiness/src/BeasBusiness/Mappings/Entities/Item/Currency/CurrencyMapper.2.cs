/*
 * Projects currency rows into DTOs. The code is trimmed, and a name or ISO code that is blank or
 * only whitespace becomes null.
 */
using BeasBusiness.Models.Item.Currency;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.Currency;

// Expression<> Mapper para projeções LINQ (EF Core) diretamente no SQL
internal static class CurrencyMapper
{
	/// <summary>
	/// Locked is true only when the column equals "Y"; null or any other value gives false.
	/// </summary>
	public static readonly Expression<Func<CurrencyDB, CurrencyDto>> FromDbToDto = db => new CurrencyDto
	{
		Code = db.Code.Trim(),

		Name = string.IsNullOrWhiteSpace(db.Name)
			? null
			: db.Name.Trim(),

		IsoCode = string.IsNullOrWhiteSpace(db.IsoCode)
			? null
			: db.IsoCode.Trim(),

		Locked = db.Locked == "Y"
	};
}
