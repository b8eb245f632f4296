using System;
using System.Linq.Expressions;
using BeasBusiness.Models.BinLocation;

namespace BeasBusiness.Mappings.Entities.BinLocation
{
    internal static class BeasBinLocationMapper
    {
        /// <summary>
        /// Expression tree, so Trim and the flag comparison are translated by the database
        /// provider. Any DeleteFlag other than "Y", including null, gives an active "Y".
        /// </summary>
        public static readonly Expression<Func<BeasBinLocationDB, BinLocationDto>> FromDbToDto =
            db => new BinLocationDto
            {
                // Trim() limpia el padding de espacios del código de almacén.
                WhsCode = db.WhsCode.Trim(),
                BinCode = db.BinCode.Trim(),
                // Extrae el campo Info de la vista
                Description = db.Info,
                // Un registro marcado como borrado ('Y') se expone como inactivo
                Active = db.DeleteFlag == "Y" ? "N" : "Y",
                // La vista no expone AbsEntry
                AbsEntry = null
            };
    }
}
