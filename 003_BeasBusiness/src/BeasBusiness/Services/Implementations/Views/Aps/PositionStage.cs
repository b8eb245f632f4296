namespace BeasBusiness.Services.Implementations.Views.Aps;

/// <summary>
/// Values of a work order position's depth (STUFE) that the APS scenario selects by.
/// </summary>
internal static class PositionStage
{
    /// <summary>The order's own top-level positions, which the scenario plans; sub-assembly positions lie deeper.</summary>
    public const short InDisposition = 0;
}
