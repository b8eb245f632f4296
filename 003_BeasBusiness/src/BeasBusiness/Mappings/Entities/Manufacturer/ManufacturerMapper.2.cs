/*
 * Expression tree mapping a manufacturer row to its DTO, usable in IQueryable Select or compiled;
 * Code is cast to int and the name trimmed.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.Manufacturer;

namespace BeasBusiness.Mappings.Entities.Manufacturer
{
    internal static class ManufacturerMapper
    {
        // GET
        public static readonly Expression<Func<ManufacturerDB, ManufacturerDto>> FromDBToDTO =
            db => new ManufacturerDto
            {
                // Code: Key ohne Komma, in C#/DTO als int
                Code = (int)db.Code,
                ManufacturerName = db.ManufacturerName.Trim()
            };
    }
}
