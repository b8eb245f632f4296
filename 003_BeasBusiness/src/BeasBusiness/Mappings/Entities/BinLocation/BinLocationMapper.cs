using System;
using System.Linq.Expressions;
using BeasBusiness.Models.BinLocation;

namespace BeasBusiness.Mappings.Entities.BinLocation
{
    internal static class BinLocationMapper
    {
        /// <summary>
        /// Null codes become empty strings. AbsEntry is cast to int? so this DTO shape matches the
        /// view-based mapper, which always sets null.
        /// </summary>
        public static readonly Expression<Func<BinLocationDB, BinLocationDto>> FromDbToDto =
            db => new BinLocationDto
            {
                WhsCode = db.WhsCode ?? string.Empty,
                BinCode = db.BinCode ?? string.Empty,
                // Extrae el campo Description de la base
                Description = db.Description,
                // Mapea Disabled a la propiedad genérica Active: 'Y' (deshabilitado) -> "N", resto -> "Y"
                Active = db.Disabled == "Y" ? "N" : "Y",
                AbsEntry = db.AbsEntry
            };
    }
}
