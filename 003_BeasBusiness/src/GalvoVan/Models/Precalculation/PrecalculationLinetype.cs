namespace BeasBusiness.Models.Precalculation;

/// <summary>
/// Line types (<c>ART</c>) of precalculation lines: an operation line of the structure
/// (<c>BEAS_PK_POS</c>) and the cost-center (manufacturing cost) line of a cost schema
/// (<c>BEAS_PK_TYPEN</c>).
/// </summary>
public enum PrecalculationLinetype
{
    Operation = 52,
    CostCenter = 201,
}
