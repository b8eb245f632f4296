using System;
using System.Linq.Expressions;
using BeasBusiness.Models.ShipToAddress;

namespace BeasBusiness.Mappings.Entities.ShipToAddress;

/// <summary>
/// Mapper entre ShipToAddressDB (Entity Framework) y ShipToAddressDto (API).
/// </summary>
internal static class ShipToAddressMapper
{
    /// <summary>
    /// Proyección de base de datos a DTO optimizada para consultas LINQ.
    /// </summary>
    public static readonly Expression<Func<ShipToAddressDB, ShipToAddressDto>> FromDbToDto = db => new ShipToAddressDto
    {
        CardCode = db.CardCode,
        ShipToCode = db.ShipToCode,
        AddressType = db.AddressType,
        Street = db.Street,
        ZipCode = db.ZipCode,
        City = db.City,
        Country = db.Country
    };
}
