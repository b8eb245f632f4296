/*
 * Builds FromDbToDto, an expression tree that projects a ResourceGroupDB row into a new
 * ResourceGroupDto. Only Code is transformed, by string.Trim. Description, the created and
 * modified stamps and users, OptimizedSort, BitmapId, ColorId and UDF1 to UDF4 are copied under
 * the same names. Unlike RepairTypeMapper, no related collections are added after the base tree,
 * so the stored expression is exactly the one built here.
 */
using BeasBusiness.Models.ResourceGroup;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.ResourceGroup;

/// <summary>
/// Mapper per configurare il mapping tra <see cref="ResourceGroupDB"/> e <see cref="ResourceGroupDto"/>.
/// </summary>
internal static partial class ResourceGroupMapper
{

    /// <summary>
    /// Runs once, before the first access to FromDbToDto. The declaration has no initializer, so
    /// this is where the readonly field gets its value. A failed property lookup here surfaces as
    /// TypeInitializationException on every later use.
    /// </summary>
    static ResourceGroupMapper()
    {
        // Single lambda parameter, used as the source of every property read below.
        var db = Expression.Parameter(typeof(ResourceGroupDB), "db");

        // Code is trimmed with no null check, so invoking a compiled copy on a row whose Code is
        // null raises NullReferenceException. Every other binding copies its value directly, so a
        // null in those fields passes through as it is.
        FromDbToDto = Expression.Lambda<Func<ResourceGroupDB, ResourceGroupDto>>(
            Expression.MemberInit(
                Expression.New(typeof(ResourceGroupDto)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.Code))!.SetMethod!, Expression.Call(Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.Code))!.GetMethod!), typeof(string).GetMethod(nameof(string.Trim), Type.EmptyTypes)!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.Description))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.Description))!.GetMethod!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.CreatedTimestamp))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.CreatedTimestamp))!.GetMethod!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.CreatedUser))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.CreatedUser))!.GetMethod!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.ModifiedTimestamp))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.ModifiedTimestamp))!.GetMethod!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.ModifiedUser))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.ModifiedUser))!.GetMethod!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.OptimizedSort))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.OptimizedSort))!.GetMethod!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.BitmapId))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.BitmapId))!.GetMethod!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.ColorId))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.ColorId))!.GetMethod!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.UDF1))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.UDF1))!.GetMethod!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.UDF2))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.UDF2))!.GetMethod!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.UDF3))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.UDF3))!.GetMethod!)),
                Expression.Bind(typeof(ResourceGroupDto).GetProperty(nameof(ResourceGroupDto.UDF4))!.SetMethod!, Expression.Property(db, typeof(ResourceGroupDB).GetProperty(nameof(ResourceGroupDB.UDF4))!.GetMethod!))
            ),
            db
        );    

	}


}
