/*
 * Stored as an expression tree and not as a delegate, so a LINQ provider can translate it into a
 * column projection inside the query; calling it in memory first needs Compile().
 */
using System.Linq.Expressions;
using BeasBusiness.Models.BeasProtokoll;

namespace BeasBusiness.Mappings.Entities.BeasProtokoll;

/// <summary>
/// Projection of a BEAS_PROTOKOLL row to its DTO; the deletion columns are not carried.
/// </summary>
internal static class BeasProtokollMapper
{
    /// <summary>
    /// Each DTO member takes the column of the same name, with no conversion or null handling.
    /// </summary>
    public static readonly Expression<Func<BeasProtokollDB, BeasProtokollDto>> FromDbToDto = db => new BeasProtokollDto
    {
        Nr = db.Nr,
        Priority = db.Priority,
        Area = db.Area,
        Information = db.Information,
        Date = db.Date,
        RemoteStation = db.RemoteStation,
        Station = db.Station,
        PersonnelId = db.PersonnelId,
        CurrentUser = db.CurrentUser,
        Checked = db.Checked,
        SapErrorId = db.SapErrorId,
        BeasErrorId = db.BeasErrorId,
        BaseDocType = db.BaseDocType,
        BaseDocEntry = db.BaseDocEntry,
        BaseLineNum = db.BaseLineNum,
        BaseLineNum2 = db.BaseLineNum2,
        BaseInfo = db.BaseInfo,
        Info = db.Info,
        InfoFrom = db.InfoFrom,
        InfoDate = db.InfoDate
    };
}
