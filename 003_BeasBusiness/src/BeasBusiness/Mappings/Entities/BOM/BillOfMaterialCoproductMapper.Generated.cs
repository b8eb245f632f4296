/*
 * Builds an expression tree, once per process, that projects a BillOfMaterialCoproductDB row into
 * a new BillOfMaterialCoproductDto, and stores it in the FromDbToDto field declared in the other
 * part of the class. Model and Mpart pass through string.Trim. CoprodLinked, LineId and
 * Description are copied unchanged.
 */
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.BOM;

/// <summary>
/// Mapper per configurare il mapping tra <see cref="BillOfMaterialCoproductDB"/> e <see cref="BillOfMaterialCoproductDto"/>.
/// </summary>
internal static partial class BillOfMaterialCoproductMapper
{
    /// <summary>
    /// Runs before the class is first used. If a property lookup returns null, Expression.Bind
    /// throws here, and every later access to the class then fails with
    /// TypeInitializationException.
    /// </summary>
    static BillOfMaterialCoproductMapper()
    {
        // Single parameter that every property read in the tree uses as its source. The same
        // instance is passed to Expression.Lambda, so those reads bind to the lambda's argument.
        var db = Expression.Parameter(typeof(BillOfMaterialCoproductDB), "db");

        // Model and Mpart are trimmed with no null guard. If a compiled copy is invoked with
        // either of them null, it raises NullReferenceException.
        FromDbToDto = Expression.Lambda<Func<BillOfMaterialCoproductDB, BillOfMaterialCoproductDto>>(
            Expression.MemberInit(
                Expression.New(typeof(BillOfMaterialCoproductDto)),
                Expression.Bind(typeof(BillOfMaterialCoproductDto).GetProperty(nameof(BillOfMaterialCoproductDto.Model))!.SetMethod!, Expression.Call(Expression.Property(db, typeof(BillOfMaterialCoproductDB).GetProperty(nameof(BillOfMaterialCoproductDB.Model))!.GetMethod!), typeof(string).GetMethod(nameof(string.Trim), Type.EmptyTypes)!)),
                Expression.Bind(typeof(BillOfMaterialCoproductDto).GetProperty(nameof(BillOfMaterialCoproductDto.Mpart))!.SetMethod!, Expression.Call(Expression.Property(db, typeof(BillOfMaterialCoproductDB).GetProperty(nameof(BillOfMaterialCoproductDB.Mpart))!.GetMethod!), typeof(string).GetMethod(nameof(string.Trim), Type.EmptyTypes)!)),
                Expression.Bind(typeof(BillOfMaterialCoproductDto).GetProperty(nameof(BillOfMaterialCoproductDto.CoprodLinked))!.SetMethod!, Expression.Property(db, typeof(BillOfMaterialCoproductDB).GetProperty(nameof(BillOfMaterialCoproductDB.CoprodLinked))!.GetMethod!)),
#pragma warning disable CS0618 // Tipo o membro obsoleto
                Expression.Bind(typeof(BillOfMaterialCoproductDto).GetProperty(nameof(BillOfMaterialCoproductDto.LineId))!.SetMethod!, Expression.Property(db, typeof(BillOfMaterialCoproductDB).GetProperty(nameof(BillOfMaterialCoproductDB.LineId))!.GetMethod!)),
#pragma warning restore CS0618 // Tipo o membro obsoleto
                Expression.Bind(typeof(BillOfMaterialCoproductDto).GetProperty(nameof(BillOfMaterialCoproductDto.Description))!.SetMethod!, Expression.Property(db, typeof(BillOfMaterialCoproductDB).GetProperty(nameof(BillOfMaterialCoproductDB.Description))!.GetMethod!))
            ),
            db
        );
    }
}
