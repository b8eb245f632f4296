/*
 * Projects company rows into DTOs as an expression tree. The null-forgiving operators only silence
 * compiler warnings, so a null column still reaches the DTO as null.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.SBOCommon;


namespace BeasBusiness.Mappings.SBOCommon;

internal static class SBOCompanyMapper
{
    public static readonly Expression<Func<SBOCompanyDB, SBOCompanyDto>> FromDbToDto = db => new SBOCompanyDto
    {
        Database = db.Database!,
        Company = db.Company!,
        Version = db.Version!,
        Owner = db.Owner!
    };
}
