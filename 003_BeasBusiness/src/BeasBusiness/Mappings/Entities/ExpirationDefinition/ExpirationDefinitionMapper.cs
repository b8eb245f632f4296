using System;
using System.Linq;
using System.Linq.Expressions;
using BeasBusiness.Models.ExpirationDefinition;

namespace BeasBusiness.Mappings.Entities.ExpirationDefinition
{
    /// <summary>
    /// Pure mapping layer between Database entities and DTOs.
    /// All methods are side-effect free and contain no business logic or EF model details.
    /// </summary>
    internal static class ExpirationDefinitionMapper
    {
        /// <summary>
        /// Expression for mapping Database Entities to ExpirationDefinitionDto for read operations.
        /// This maintains the pure LINQ projection required for efficient IQueryable compilation.
        /// </summary>
        public static readonly Expression<Func<ExpirationDefinitionDB, ExpirationDefinitionDto>> FromDbToDto = db => new ExpirationDefinitionDto
        {
            Code = db.Code.Trim(),
            Description = db.Description,
            Days = db.Days,
            Months = db.Months,
            Years = db.Years,
            EndOfTheMonth = db.EndOfTheMonth == "J"
        };

        /// <summary>
        /// Pure method for mapping a DTO to the platform domain model.
        /// This does not perform validation, set system fields, or mutate anything.
        /// </summary>
        /// <param name="dto">The incoming API DTO.</param>
        /// <returns>The corresponding ExpirationDefinitionDomain model.</returns>
        public static ExpirationDefinitionDomain FromDtoToDomain(ExpirationDefinitionDto dto)
        {
            // Copies the values as given. Code is not trimmed here, unlike on the read side, where
            // Code is trimmed and EndOfTheMonth is true only for "J".
            return new ExpirationDefinitionDomain
            {
                Code = dto.Code,
                Description = dto.Description,
                Days = dto.Days,
                Months = dto.Months,
                Years = dto.Years,
                EndOfTheMonth = dto.EndOfTheMonth
            };
        }
    }
}
