namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Response for position-based navigation endpoints
/// </summary>
public record NavigationPositionResponse(int PositionId);
