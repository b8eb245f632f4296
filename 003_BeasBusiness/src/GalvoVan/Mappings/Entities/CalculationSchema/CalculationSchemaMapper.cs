/*
 * Maps calculation schema rows between the database entity, the DTO and the domain model, and
 * reads or writes a single numbered user formula on the entity. The row-to-DTO mapping is kept as
 * an expression tree and also compiled once for in-memory calls through ToDto. The DTO-to-domain
 * mapping copies scalar settings and rebuilds the formula list. Three reflection-built property
 * tables, indexed by formula number minus one, let ReadUserFormula and WriteUserFormula reach the
 * fixed UserFormulaN columns without a switch. Static initialisation resolves every such property
 * up front, so a missing column fails the first time the class is used.
 */
using System.Linq.Expressions;
using System.Reflection;
using BeasBusiness.Models.CalculationSchema;

namespace BeasBusiness.Mappings.Entities.CalculationSchema;

internal static class CalculationSchemaMapper
{
    /// <summary>
    /// Compared with ordinal, case-sensitive string equality against the trimmed code, so a padded
    /// "Std  " counts as standard but "std" does not.
    /// </summary>
    public const string StandardCode = "Std";

    /// <summary>
    /// Element i holds the UserFormula(i+1)Text property; the ObjectId and Value tables below
    /// follow the same layout, so one index addresses all three parts of a formula.
    /// </summary>
    private static readonly PropertyInfo[] TextProperties = UserFormulaProperties("Text");

    private static readonly PropertyInfo[] ObjectIdProperties = UserFormulaProperties("ObjectId");

    private static readonly PropertyInfo[] ValueProperties = UserFormulaProperties("Value");

    /// <summary>
    /// An expression tree rather than a plain delegate, so it can be handed to a queryable
    /// projection as well as compiled. The numeric flags become true only when equal to 1, so 0, 2
    /// or any other stored value reads as false. When CalculateAutomatic is null it defaults to the
    /// opposite of UseActualPrice: null with UseActualPrice 1 gives false, null with 0 gives true,
    /// and a stored 2 gives false.
    /// </summary>
    public static readonly Expression<Func<CalculationSchemaDB, CalculationSchemaDto>> FromDbToDto =
        db => new CalculationSchemaDto
        {
            Code = db.Code.Trim(),
            Description = db.Description,
            Info = db.Info,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            CalculateSubassembly = db.CalculateSubassembly == 1,
            SchemaBySubassembly = db.SchemaBySubassembly == 1,
            LockChange = db.LockChange == 1,
            DisableSchemaView = db.DisableSchemaView == 1,
            CalculateAutomatic = db.CalculateAutomatic == null ? (db.UseActualPrice == 1 ? false : true) : (db.CalculateAutomatic == 1 ? true : false),
            NoBestOffers = db.NoBestOffers == 1,
            UseActualPrice = db.UseActualPrice == 1,
            IsStandard = db.Code.Trim() == StandardCode ? true : false,

            UserFormulas = new List<CalculationSchemaUserFormulaDto>
            {
                new()
                {
                    // Index is one-based and equals the column number, which is the value
                    // ReadUserFormula and WriteUserFormula expect. For example, Index 3 maps to
                    // table slot 2, the UserFormula3 properties.
                    Index = 1,
                    Text = db.UserFormula1Text,
                    ObjectId = db.UserFormula1ObjectId,
                    Value = db.UserFormula1Value,
                },
                new()
                {
                    Index = 2,
                    Text = db.UserFormula2Text,
                    ObjectId = db.UserFormula2ObjectId,
                    Value = db.UserFormula2Value,
                },
                new()
                {
                    Index = 3,
                    Text = db.UserFormula3Text,
                    ObjectId = db.UserFormula3ObjectId,
                    Value = db.UserFormula3Value,
                },
                new()
                {
                    Index = 4,
                    Text = db.UserFormula4Text,
                    ObjectId = db.UserFormula4ObjectId,
                    Value = db.UserFormula4Value,
                },
                new()
                {
                    Index = 5,
                    Text = db.UserFormula5Text,
                    ObjectId = db.UserFormula5ObjectId,
                    Value = db.UserFormula5Value,
                },
                new()
                {
                    Index = 6,
                    Text = db.UserFormula6Text,
                    ObjectId = db.UserFormula6ObjectId,
                    Value = db.UserFormula6Value,
                },
                new()
                {
                    Index = 7,
                    Text = db.UserFormula7Text,
                    ObjectId = db.UserFormula7ObjectId,
                    Value = db.UserFormula7Value,
                },
                new()
                {
                    Index = 8,
                    Text = db.UserFormula8Text,
                    ObjectId = db.UserFormula8ObjectId,
                    Value = db.UserFormula8Value,
                },
                new()
                {
                    Index = 9,
                    Text = db.UserFormula9Text,
                    ObjectId = db.UserFormula9ObjectId,
                    Value = db.UserFormula9Value,
                },
                new()
                {
                    Index = 10,
                    Text = db.UserFormula10Text,
                    ObjectId = db.UserFormula10ObjectId,
                    Value = db.UserFormula10Value,
                },
                new()
                {
                    Index = 11,
                    Text = db.UserFormula11Text,
                    ObjectId = db.UserFormula11ObjectId,
                    Value = db.UserFormula11Value,
                },
                new()
                {
                    Index = 12,
                    Text = db.UserFormula12Text,
                    ObjectId = db.UserFormula12ObjectId,
                    Value = db.UserFormula12Value,
                },
                new()
                {
                    Index = 13,
                    Text = db.UserFormula13Text,
                    ObjectId = db.UserFormula13ObjectId,
                    Value = db.UserFormula13Value,
                },
                new()
                {
                    Index = 14,
                    Text = db.UserFormula14Text,
                    ObjectId = db.UserFormula14ObjectId,
                    Value = db.UserFormula14Value,
                },
                new()
                {
                    Index = 15,
                    Text = db.UserFormula15Text,
                    ObjectId = db.UserFormula15ObjectId,
                    Value = db.UserFormula15Value,
                },
                new()
                {
                    Index = 16,
                    Text = db.UserFormula16Text,
                    ObjectId = db.UserFormula16ObjectId,
                    Value = db.UserFormula16Value,
                },
                new()
                {
                    Index = 17,
                    Text = db.UserFormula17Text,
                    ObjectId = db.UserFormula17ObjectId,
                    Value = db.UserFormula17Value,
                },
                new()
                {
                    Index = 18,
                    Text = db.UserFormula18Text,
                    ObjectId = db.UserFormula18ObjectId,
                    Value = db.UserFormula18Value,
                },
                new()
                {
                    Index = 19,
                    Text = db.UserFormula19Text,
                    ObjectId = db.UserFormula19ObjectId,
                    Value = db.UserFormula19Value,
                },
                new()
                {
                    Index = 20,
                    Text = db.UserFormula20Text,
                    ObjectId = db.UserFormula20ObjectId,
                    Value = db.UserFormula20Value,
                },
                new()
                {
                    Index = 21,
                    Text = db.UserFormula21Text,
                    ObjectId = db.UserFormula21ObjectId,
                    Value = db.UserFormula21Value,
                },
                new()
                {
                    Index = 22,
                    Text = db.UserFormula22Text,
                    ObjectId = db.UserFormula22ObjectId,
                    Value = db.UserFormula22Value,
                },
                new()
                {
                    Index = 23,
                    Text = db.UserFormula23Text,
                    ObjectId = db.UserFormula23ObjectId,
                    Value = db.UserFormula23Value,
                },
                new()
                {
                    Index = 24,
                    Text = db.UserFormula24Text,
                    ObjectId = db.UserFormula24ObjectId,
                    Value = db.UserFormula24Value,
                },
                new()
                {
                    Index = 25,
                    Text = db.UserFormula25Text,
                    ObjectId = db.UserFormula25ObjectId,
                    Value = db.UserFormula25Value,
                },
            },
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

    /// <summary>
    /// Must stay below FromDbToDto, because static field initialisers run in textual order. Placed
    /// above it, Compile would run on a still-null field and the type initialiser would throw.
    /// </summary>
    private static readonly Func<CalculationSchemaDB, CalculationSchemaDto> FromDbToDtoCompiled = FromDbToDto.Compile();

    /// <summary>
    /// Runs the cached compiled delegate, so the expression is compiled only once per process
    /// rather than on every call.
    /// </summary>
    public static CalculationSchemaDto ToDto(this CalculationSchemaDB db) =>
        FromDbToDtoCompiled(db);

    /// <summary>
    /// Copies settings one to one, but leaves out IsStandard and the created and modified audit
    /// fields. Formulas are copied into fresh objects in a new list, so the domain model shares no
    /// formula instances with the DTO. A null formula list stays null.
    /// </summary>
    public static CalculationSchemaDomain FromDtoToDomain(this CalculationSchemaDto dto) =>
        new()
        {
            Code = dto.Code,
            Description = dto.Description,
            Info = dto.Info,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            CalculateSubassembly = dto.CalculateSubassembly,
            SchemaBySubassembly = dto.SchemaBySubassembly,
            LockChange = dto.LockChange,
            DisableSchemaView = dto.DisableSchemaView,
            CalculateAutomatic = dto.CalculateAutomatic,
            NoBestOffers = dto.NoBestOffers,
            UseActualPrice = dto.UseActualPrice,

            UserFormulas = dto.UserFormulas?
                .Select(formula => new CalculationSchemaUserFormulaDto
                {
                    Index = formula.Index,
                    Text = formula.Text,
                    ObjectId = formula.ObjectId,
                    Value = formula.Value,
                })
                .ToList(),
        };

    /// <summary>
    /// Reads one formula by reflection using the one-based index. An index of 0 or above the table
    /// length throws IndexOutOfRangeException. The casts unbox the property values, so a property
    /// whose type differs from the cast target throws InvalidCastException.
    /// </summary>
    public static CalculationSchemaUserFormulaDto ReadUserFormula(this CalculationSchemaDB db, int index) =>
        new()
        {
            Index = index,
            Text = (string?)TextProperties[index - 1].GetValue(db),
            ObjectId = (int?)ObjectIdProperties[index - 1].GetValue(db),
            Value = (int?)ValueProperties[index - 1].GetValue(db),
        };

    /// <summary>
    /// The inverse of ReadUserFormula: writes the three parts of the formula into the columns
    /// selected by formula.Index. Only those three columns change; the others are left as they
    /// were.
    /// </summary>
    public static void WriteUserFormula(this CalculationSchemaDB db, CalculationSchemaUserFormulaDto formula)
    {
        // Text is set first, so an out-of-range Index throws here before anything is written.
        TextProperties[formula.Index - 1].SetValue(db, formula.Text);
        // If this SetValue throws, the Text column written just above keeps its new value.
        ObjectIdProperties[formula.Index - 1].SetValue(db, formula.ObjectId);
        // Value is the last part written, so a failure here leaves Text and ObjectId already
        // updated.
        ValueProperties[formula.Index - 1].SetValue(db, formula.Value);
    }

    /// <summary>
    /// Builds a table of properties named UserFormula{n}{suffix} for n from 1 to
    /// CalculationSchemaDomain.UserFormulaCount, in ascending order, so that slot n-1 holds column
    /// n. A missing property throws InvalidOperationException during static initialisation, which
    /// then surfaces as a TypeInitializationException.
    /// </summary>
    private static PropertyInfo[] UserFormulaProperties(string suffix) =>
        Enumerable.Range(1, CalculationSchemaDomain.UserFormulaCount)
            .Select(index => typeof(CalculationSchemaDB)
                .GetProperty($"UserFormula{index}{suffix}") ??
                    throw new InvalidOperationException($"CalculationSchemaDB has no UserFormula{index}{suffix}."))
            .ToArray();
}
