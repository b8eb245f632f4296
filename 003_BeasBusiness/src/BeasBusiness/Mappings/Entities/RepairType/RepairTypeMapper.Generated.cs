/*
 * Converts repair types between DTO, domain and DB forms. FromDtoToDomain copies the five fields
 * as they are. FromDomainToDb copies them too, but writes each bool flag as 1 or 0 and leaves the
 * created and modified fields unset. The static constructor builds FromDbToDto as an expression
 * tree that trims Code, sets each flag to true only when it equals 1, and copies the description
 * and audit fields. It then passes the tree by reference to three RepairTypeMapperExtended
 * methods, in the order ResourceGroup, RepairTypeText, Resource.
 */
using BeasBusiness.Models.RepairType;

using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.RepairType;

/// <summary>
/// Mapper per configurare il mapping tra <see cref="RepairTypeDB"/> e <see cref="RepairTypeDto"/>.
/// </summary>
internal static partial class RepairTypeMapper
{

    /// <summary>
    /// Converte un DTO in un domain object.
    /// </summary>
    /// <param name="dto">Il DTO da convertire.</param>
    /// <returns>Il domain object risultante.</returns>
    public static RepairTypeDomain FromDtoToDomain(RepairTypeDto dto) => new()
    {

		Code = dto.Code,

		Description = dto.Description,

		ForSales = dto.ForSales,

		ForPurchase = dto.ForPurchase,

		ForInternal = dto.ForInternal

    };


    /// <summary>
    /// Converte un domain object in un db object.
    /// </summary>
    /// <param name="domain">Il domain object da convertire.</param>
    /// <returns>Il db object risultante.</returns>
    public static RepairTypeDB FromDomainToDb(RepairTypeDomain domain) => new()
    {

		Code = domain.Code,

		Description = domain.Description,

		ForSales = domain.ForSales ? 1 : 0,

		ForPurchase = domain.ForPurchase ? 1 : 0,

		ForInternal = domain.ForInternal ? 1 : 0


    };


    /// <summary>
    /// Espressione per il mapping da DB a DTO.
    /// </summary>
    public static readonly Expression<Func<RepairTypeDB, RepairTypeDto>> FromDbToDto;

    /// <summary>
    /// Runs once before the class is first used. The three extension calls at its end receive
    /// FromDbToDto by reference, so each can replace the tree and sees whatever the previous call
    /// left there. They must run after the base assignment below.
    /// </summary>
    static RepairTypeMapper()
    {
        // Shared parameter for every member read, also passed to Expression.Lambda as its only
        // argument.
        var db = Expression.Parameter(typeof(RepairTypeDB), "db");

        // Each flag test compares the DB value with the constant 1 converted to int?, so a flag is
        // true only for exactly 1: 1 gives true, while 0, 2 or null give false. FromDomainToDb
        // writes true as 1 and false as 0, so a flag keeps its value on a round trip through the
        // DB. Code is trimmed without a null check.
        FromDbToDto = Expression.Lambda<Func<RepairTypeDB, RepairTypeDto>>(
            Expression.MemberInit(
                Expression.New(typeof(RepairTypeDto)),
                Expression.Bind(typeof(RepairTypeDto).GetProperty(nameof(RepairTypeDto.Code))!.SetMethod!, Expression.Call(Expression.Property(db, typeof(RepairTypeDB).GetProperty(nameof(RepairTypeDB.Code))!.GetMethod!), typeof(string).GetMethod(nameof(string.Trim), Type.EmptyTypes)!)),
                Expression.Bind(typeof(RepairTypeDto).GetProperty(nameof(RepairTypeDto.Description))!.SetMethod!, Expression.Property(db, typeof(RepairTypeDB).GetProperty(nameof(RepairTypeDB.Description))!.GetMethod!)),
                Expression.Bind(typeof(RepairTypeDto).GetProperty(nameof(RepairTypeDto.ForSales))!.SetMethod!, Expression.Condition(Expression.Equal(Expression.Property(db, typeof(RepairTypeDB).GetProperty(nameof(RepairTypeDB.ForSales))!.GetMethod!), Expression.Convert(Expression.Constant(1), typeof(int?))), Expression.Constant(true), Expression.Constant(false))),
                Expression.Bind(typeof(RepairTypeDto).GetProperty(nameof(RepairTypeDto.ForPurchase))!.SetMethod!, Expression.Condition(Expression.Equal(Expression.Property(db, typeof(RepairTypeDB).GetProperty(nameof(RepairTypeDB.ForPurchase))!.GetMethod!), Expression.Convert(Expression.Constant(1), typeof(int?))), Expression.Constant(true), Expression.Constant(false))),
                Expression.Bind(typeof(RepairTypeDto).GetProperty(nameof(RepairTypeDto.ForInternal))!.SetMethod!, Expression.Condition(Expression.Equal(Expression.Property(db, typeof(RepairTypeDB).GetProperty(nameof(RepairTypeDB.ForInternal))!.GetMethod!), Expression.Convert(Expression.Constant(1), typeof(int?))), Expression.Constant(true), Expression.Constant(false))),
                Expression.Bind(typeof(RepairTypeDto).GetProperty(nameof(RepairTypeDto.CreatedTimestamp))!.SetMethod!, Expression.Property(db, typeof(RepairTypeDB).GetProperty(nameof(RepairTypeDB.CreatedTimestamp))!.GetMethod!)),
                Expression.Bind(typeof(RepairTypeDto).GetProperty(nameof(RepairTypeDto.CreatedUser))!.SetMethod!, Expression.Property(db, typeof(RepairTypeDB).GetProperty(nameof(RepairTypeDB.CreatedUser))!.GetMethod!)),
                Expression.Bind(typeof(RepairTypeDto).GetProperty(nameof(RepairTypeDto.ModifiedTimestamp))!.SetMethod!, Expression.Property(db, typeof(RepairTypeDB).GetProperty(nameof(RepairTypeDB.ModifiedTimestamp))!.GetMethod!)),
                Expression.Bind(typeof(RepairTypeDto).GetProperty(nameof(RepairTypeDto.ModifiedUser))!.SetMethod!, Expression.Property(db, typeof(RepairTypeDB).GetProperty(nameof(RepairTypeDB.ModifiedUser))!.GetMethod!))
            ),
            db
        );



		# region ResourceGroup
		
		// hasMany
        RepairTypeMapperExtended.AddResourceGroupHasMany(ref FromDbToDto);

		# endregion
		

		# region RepairTypeText
		
		// hasMany
        RepairTypeMapperExtended.AddRepairTypeTextHasMany(ref FromDbToDto);

		# endregion
		

		# region Resource
		
		// hasMany
        RepairTypeMapperExtended.AddResourceHasMany(ref FromDbToDto);

		# endregion
		

        
	}


}
