/*
 * Projects ship-to address rows into DTOs by copying each field unchanged, as an expression tree
 * that a LINQ query provider can translate.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.ShipToAddress;


namespace BeasBusiness.Mappings.Entities.ShipToAddress;

internal static class ShipToAddressMapper
{
    public static readonly Expression<Func<ShipToAddressDB, ShipToAddressDto>> FromDbToDto =
        db => new ShipToAddressDto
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
