namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>
/// Line kinds the post-calculation tells apart.
/// </summary>
internal static class GalsalorLineKind
{
  /// <summary>
  /// These are fixed codes with gaps between them, so do not renumber them.
  /// </summary>
  public const int SchemaLine = 2;
  public const int Item = 50;
  public const int Operation = 52;
  public const int Tool = 58;
  public const int Booking = 100;
  public const int Movement = 101;
}
