using System.Linq.Expressions;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;

namespace BeasBusiness.Services.Implementations.Entities.QcOrders;

// The three mutually exclusive outcomes of a sample: released, locked, or still open.
internal static class QcSampleOutcome
{
    private const string LockedFlag = "E";         // Locked
    private const string ManuallyLockedFlag = "I"; // ManuallyLocked

    /// <summary>
    /// Release 1 outranks any inspection flag; a released sample is OK even when locked.
    /// </summary>
    public static readonly Expression<Func<QcOrderMeasurementDB, bool>> IsOk =
        m => m.Release == 1;
    /// <summary>
    /// Flags are trimmed and a null flag counts as empty, so "E " still means locked.
    /// </summary>
    public static readonly Expression<Func<QcOrderMeasurementDB, bool>> IsError =
        m => m.Release != 1 && ((m.InspectionFlag ?? "").Trim() == LockedFlag || (m.InspectionFlag ?? "").Trim() == ManuallyLockedFlag);
    /// <summary>
    /// Exact complement of the two above, so every sample falls into exactly one outcome.
    /// </summary>
    public static readonly Expression<Func<QcOrderMeasurementDB, bool>> IsOpen =
        m => m.Release != 1 && (m.InspectionFlag ?? "").Trim() != LockedFlag && (m.InspectionFlag ?? "").Trim() != ManuallyLockedFlag;
}
