using System.Linq.Expressions;
using BeasBusiness.Models.UdfConfig;

namespace BeasBusiness.Mappings.Entities.UdfConfig;

/// <summary>
/// Projects a stored UDF setting. Code is "Entity|Field" (the key ParseKey splits) and Name adds
/// the label after a colon, as for the entries generated from the system setup.
/// </summary>
internal static class UdfConfigMapper
{
    public static Expression<Func<UdfConfigDB, UdfConfigDto>> FromDbToDto() => db => new UdfConfigDto
    {
        Code = db.EntityName + "|" + db.FieldName,
        Name = db.EntityName + "|" + db.FieldName + ": " + (db.Label ?? ""),
        EntityName = db.EntityName,
        FieldName = db.FieldName,
        Label = db.Label,
        Visible = db.Visible,
        VisibleInEditView = db.VisibleInEditView,
        Editable = db.Editable,
        DataType = db.DataType,
    };
}
